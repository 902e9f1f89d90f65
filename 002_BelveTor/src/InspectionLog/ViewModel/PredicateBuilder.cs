/*
 * Composes boolean expression trees so that filter conditions can be chained before compiling.
 * True gives a neutral start for And chains, and False gives one for Or chains.
 */
using System;
using System.Linq.Expressions;
using System.Linq;

namespace BelveTor.InspectionLog.ViewModel
{
    public static class PredicateBuilder 
    {
        public static Expression<Func<T, bool>> True<T>() { return f => true; }
        public static Expression<Func<T, bool>> False<T>() { return f => false; }
        
        public static Expression<Func<T, bool>> Or<T>(
            this Expression<Func<T, bool>> expr1, 
            Expression<Func<T, bool>> expr2)
        {
            // The second expression is invoked with the first one's parameters, so the combined
            // lambda keeps a single parameter list.
            var invokedExpr = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression> ());
            return Expression.Lambda<Func<T, bool>> (
                Expression.OrElse (expr1.Body, invokedExpr), expr1.Parameters);
        }
        
        public static Expression<Func<T, bool>> And<T>(
            this Expression<Func<T, bool>> expr1, 
            Expression<Func<T, bool>> expr2)
        {
            
            var invokedExpr = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
            // AndAlso short-circuits, so expr2 is evaluated only when expr1's body is true.
            return Expression.Lambda<Func<T, bool>>(
                Expression.AndAlso(expr1.Body, invokedExpr), expr1.Parameters);
        }
    }
}
