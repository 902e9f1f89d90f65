/*
 * Checks that filters built from PredicateBuilder's True and False seeds with And and Or compile
 * to plain conjunction and disjunction, applied to the frame numbers 1 to 6.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using BelveTor.InspectionLog.ViewModel;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// The filmstrip filter is built by chaining conditions onto PredicateBuilder's seeds.
    /// </summary>
    public class InspectionLogFilterTests
    {
        private static readonly int[] Frames = { 1, 2, 3, 4, 5, 6 };

        [Fact]
        public void AndChain_KeepsOnlyItemsMeetingEveryCondition()
        {
            // Starting from True, each And narrows the set: of 1 to 6, only values above 2 that
            // are also even remain, which leaves 4 and 6.
            Expression<Func<int, bool>> filter = PredicateBuilder.True<int>().And(f => f > 2).And(f => f % 2 == 0);

            Assert.Equal(new[] { 4, 6 }, Frames.Where(filter.Compile()));
        }

        [Fact]
        public void OrChain_KeepsItemsMeetingAnyCondition()
        {
            Expression<Func<int, bool>> filter = PredicateBuilder.False<int>().Or(f => f == 1).Or(f => f == 5);

            Assert.Equal(new[] { 1, 5 }, Frames.Where(filter.Compile()));
        }
    }
}
