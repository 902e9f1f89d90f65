/*
 * Static lookup that maps an inspection tool name and a history or test key to a result key. The
 * table is a dictionary of dictionaries (tool name, then history key, then result key). The static
 * constructor fills it once, and afterwards GetParameterResultKey only reads it. The same history
 * key can map differently per tool, as LAYOUT_TOTAL_COUNT does under Edge and Object, so a lookup
 * needs both names.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelveTor.ControlLibrary.UserControls.ViewModel
{
    public static class ToolParameterTestToResultKeyMap
    {
        #region Static Members
        /// <summary>
        /// Outer keys are the nine tool names added by InitializeToolHistoryKeyToResultKeyMap. Each
        /// inner dictionary often maps several history keys onto one result key.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> _toolHistoryKeyToResultKeyMap;
        #endregion
        
        #region Constructor
        static ToolParameterTestToResultKeyMap()
        {
            // The outer dictionary is created before the initializer runs, since the initializer
            // only adds to it.
            _toolHistoryKeyToResultKeyMap = new Dictionary<string, Dictionary<string, string>>();
            InitializeToolHistoryKeyToResultKeyMap();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Each tool's inner dictionary is added exactly once. Dictionary.Add throws on a repeated
        /// key, and an exception here fails the static constructor, which leaves the type unusable.
        /// </summary>
        private static void InitializeToolHistoryKeyToResultKeyMap()
        {
            #region Barcode
            // Barcode maps its single outcome key to the base results count key, which Blemish and
            // Match also use for LAYOUT_PASS_COUNT.
            var barcodeHistoryKeyToResultConditionToResultKeyMap = new Dictionary<string, string>()
            {
                {"LAYOUT_TEST_OUTCOME","VCI_SENSOR_INSPECTION_TOOLS_BASE_RESULTS_COUNT"},                
            };
            _toolHistoryKeyToResultKeyMap.Add("Barcode", barcodeHistoryKeyToResultConditionToResultKeyMap);
            #endregion

            #region Bead
            // Bead maps five width and length statistics, each to its own result key.
            Dictionary<string, string> BeadHistoryKeyToResultConditionToResultKeyMap = new Dictionary<string, string>()
            {
                {"LAYOUT_SAMLLEST_WIDTH","VCI_SENSOR_INSPECTION_TOOLS_BEAD_RESULTS_MINWIDTHFOUND"},
                {"LAYOUT_AVERAGE_WIDTH","VCI_SENSOR_INSPECTION_TOOLS_BEAD_RESULTS_AVGWIDTHFOUND"},
                {"LAYOUT_LONGEST_GOOD","VCI_SENSOR_INSPECTION_TOOLS_BEAD_RESULTS_LONGESTGOOD"},
                {"LAYOUT_LONGEST_NARROW","VCI_SENSOR_INSPECTION_TOOLS_BEAD_RESULTS_LONGESTNARROW"},
                {"LAYOUT_LONGEST_WIDE","VCI_SENSOR_INSPECTION_TOOLS_BEAD_RESULTS_LONGESTWIDE"}                                
            };
            _toolHistoryKeyToResultKeyMap.Add("Bead", BeadHistoryKeyToResultConditionToResultKeyMap);
            #endregion

            #region Blemish
            Dictionary<string, string> BlemishHistoryKeyToResultConditionToResultKeyMap = new Dictionary<string, string>()
            {
                {"LAYOUT_PASS_COUNT","VCI_SENSOR_INSPECTION_TOOLS_BASE_RESULTS_COUNT"}
            };
            _toolHistoryKeyToResultKeyMap.Add("Blemish", BlemishHistoryKeyToResultConditionToResultKeyMap);
            #endregion

            #region Blob
            // All thirteen Blob measurements resolve to the same blob results key, so the result
            // key alone does not tell them apart.
            Dictionary<string, string> BlobHistoryKeyToResultConditionToResultKeyMap = new Dictionary<string, string>()
            {
                {"LAYOUT_AREA","VCI_SENSOR_INSPECTION_TOOLS_BLOB_RESULTS_AREABLOBS"},
                {"LAYOUT_PERIMETER","VCI_SENSOR_INSPECTION_TOOLS_BLOB_RESULTS_AREABLOBS"},
                {"LAYOUT_COMPACTNESS","VCI_SENSOR_INSPECTION_TOOLS_BLOB_RESULTS_AREABLOBS"},
                {"LAYOUT_MAJORAXISLENGTH","VCI_SENSOR_INSPECTION_TOOLS_BLOB_RESULTS_AREABLOBS"},
                {"LAYOUT_MINORAXISLENGTH","VCI_SENSOR_INSPECTION_TOOLS_BLOB_RESULTS_AREABLOBS"},
                {"LAYOUT_ECCENTRICITY","VCI_SENSOR_INSPECTION_TOOLS_BLOB_RESULTS_AREABLOBS"},
                {"LAYOUT_MINRADIUS","VCI_SENSOR_INSPECTION_TOOLS_BLOB_RESULTS_AREABLOBS"},
                {"LAYOUT_MAXRADIUS","VCI_SENSOR_INSPECTION_TOOLS_BLOB_RESULTS_AREABLOBS"},
                {"LAYOUT_MAJORAXISANGLE","VCI_SENSOR_INSPECTION_TOOLS_BLOB_RESULTS_AREABLOBS"},
                {"LAYOUT_TOPLEFTBOUNDINGBOXPOSITIONX","VCI_SENSOR_INSPECTION_TOOLS_BLOB_RESULTS_AREABLOBS"},
                {"LAYOUT_TOPLEFTBOUNDINGBOXPOSITIONY","VCI_SENSOR_INSPECTION_TOOLS_BLOB_RESULTS_AREABLOBS"},
                {"LAYOUT_BOTTOMRIGHTBOUNDINGBOXPOSITIONX","VCI_SENSOR_INSPECTION_TOOLS_BLOB_RESULTS_AREABLOBS"},
                {"LAYOUT_BOTTOMRIGHTBOUNDINGBOXPOSITIONY","VCI_SENSOR_INSPECTION_TOOLS_BLOB_RESULTS_AREABLOBS"}                                
            };
            _toolHistoryKeyToResultKeyMap.Add("Blob", BlobHistoryKeyToResultConditionToResultKeyMap);
            #endregion

            #region Edge
            // Here LAYOUT_MAXIMUM_EDGE_STRENGTH gives the Edge result key, while the LocateEx
            // table maps the same name to a LocateEx key.
            Dictionary<string, string> EdgeHistoryKeyToResultConditionToResultKeyMap = new Dictionary<string, string>()
            {
                {"LAYOUT_TOTAL_COUNT","VCI_SENSOR_INSPECTION_TOOLS_EDGE_RESULTS_TOTALCOUNT"},
                {"LAYOUT_MAXIMUM_EDGE_STRENGTH","VCI_SENSOR_INSPECTION_TOOLS_EDGE_RESULTS_MAXIMUMEDGESTRENGTH"}
            };
            _toolHistoryKeyToResultKeyMap.Add("Edge", EdgeHistoryKeyToResultConditionToResultKeyMap);
            #endregion

            #region LocateEx
            // The location and rotation range tests point at the LocateEx edges result. The three
            // anchor offset tests point at the base TRANSROTPRODUCED result, which Match uses as
            // well.
            Dictionary<string, string> LocateExHistoryKeyToResultConditionToResultKeyMap = new Dictionary<string, string>()
            {
                {"VCI_SENSOR_INSPECTION_TOOLS_LOCATEEX_TESTS_LOCATIONX_CONDITIONS_RANGE","VCI_SENSOR_INSPECTION_TOOLS_LOCATEEX_RESULTS_EDGES"},
                {"VCI_SENSOR_INSPECTION_TOOLS_LOCATEEX_TESTS_LOCATIONY_CONDITIONS_RANGE","VCI_SENSOR_INSPECTION_TOOLS_LOCATEEX_RESULTS_EDGES"},
                {"VCI_SENSOR_INSPECTION_TOOLS_LOCATEEX_TESTS_ROTATION_CONDITIONS_RANGE","VCI_SENSOR_INSPECTION_TOOLS_LOCATEEX_RESULTS_EDGES"},
                {"LAYOUT_MAXIMUM_EDGE_STRENGTH","VCI_SENSOR_INSPECTION_TOOLS_LOCATEEX_RESULTS_MAXIMUMEDGESTRENGTH"},
                {"VCI_SENSOR_INSPECTION_TOOLS_BASE_TESTS_ANCHOROFFSET_DX_CONDITIONS_RANGE","VCI_SENSOR_INSPECTION_TOOLS_BASE_RESULTS_TRANSROTPRODUCED"},
                {"VCI_SENSOR_INSPECTION_TOOLS_BASE_TESTS_ANCHOROFFSET_DY_CONDITIONS_RANGE","VCI_SENSOR_INSPECTION_TOOLS_BASE_RESULTS_TRANSROTPRODUCED"},
                {"VCI_SENSOR_INSPECTION_TOOLS_BASE_TESTS_ANCHOROFFSET_DTHETA_CONDITIONS_RANGE","VCI_SENSOR_INSPECTION_TOOLS_BASE_RESULTS_TRANSROTPRODUCED"}
            };
            _toolHistoryKeyToResultKeyMap.Add("LocateEx", LocateExHistoryKeyToResultConditionToResultKeyMap);
            #endregion

            #region Match
            // Match follows the LocateEx pattern: location and rotation tests map to the matches
            // result and anchor offsets to the base result. It adds a pass count entry that maps
            // to the base count key.
            Dictionary<string, string> MatchHistoryKeyToResultConditionToResultKeyMap = new Dictionary<string, string>()
            {
                {"LAYOUT_PASS_COUNT","VCI_SENSOR_INSPECTION_TOOLS_BASE_RESULTS_COUNT"},
                {"VCI_SENSOR_INSPECTION_TOOLS_MATCH_TESTS_LOCATIONX_CONDITIONS_RANGE","VCI_SENSOR_INSPECTION_TOOLS_MATCH_RESULTS_MATCHES"},
                {"VCI_SENSOR_INSPECTION_TOOLS_MATCH_TESTS_LOCATIONY_CONDITIONS_RANGE","VCI_SENSOR_INSPECTION_TOOLS_MATCH_RESULTS_MATCHES"},
                {"VCI_SENSOR_INSPECTION_TOOLS_MATCH_TESTS_ROTATION_CONDITIONS_RANGE","VCI_SENSOR_INSPECTION_TOOLS_MATCH_RESULTS_MATCHES"},
                {"VCI_SENSOR_INSPECTION_TOOLS_BASE_TESTS_ANCHOROFFSET_DX_CONDITIONS_RANGE","VCI_SENSOR_INSPECTION_TOOLS_BASE_RESULTS_TRANSROTPRODUCED"},
                {"VCI_SENSOR_INSPECTION_TOOLS_BASE_TESTS_ANCHOROFFSET_DY_CONDITIONS_RANGE","VCI_SENSOR_INSPECTION_TOOLS_BASE_RESULTS_TRANSROTPRODUCED"},
                {"VCI_SENSOR_INSPECTION_TOOLS_BASE_TESTS_ANCHOROFFSET_DTHETA_CONDITIONS_RANGE","VCI_SENSOR_INSPECTION_TOOLS_BASE_RESULTS_TRANSROTPRODUCED"}
            };
            _toolHistoryKeyToResultKeyMap.Add("Match", MatchHistoryKeyToResultConditionToResultKeyMap);
            #endregion

            #region Object
            // Object maps its four width tests to the objects result key and its total count to
            // its own count key.
            Dictionary<string, string> ObjectHistoryKeyToResultConditionToResultKeyMap = new Dictionary<string, string>()
            {
                {"LAYOUT_TOTAL_COUNT","VCI_SENSOR_INSPECTION_TOOLS_OBJECT_RESULTS_TOTALCOUNT"},
                {"VCI_SENSOR_INSPECTION_TOOLS_OBJECT_TESTS_WIDTH_ALL_DARK_CONDITIONS_RANGE","VCI_SENSOR_INSPECTION_TOOLS_OBJECT_RESULTS_OBJECTS"},
                {"VCI_SENSOR_INSPECTION_TOOLS_OBJECT_TESTS_WIDTH_ALL_BRIGHT_CONDITIONS_RANGE","VCI_SENSOR_INSPECTION_TOOLS_OBJECT_RESULTS_OBJECTS"},
                {"VCI_SENSOR_INSPECTION_TOOLS_OBJECT_TESTS_WIDTH_INDIVIDUAL_CONDITIONS_RANGE","VCI_SENSOR_INSPECTION_TOOLS_OBJECT_RESULTS_OBJECTS"},
                {"VCI_SENSOR_INSPECTION_TOOLS_OBJECT_TESTS_WIDTH_FIRST_CONDITIONS_RANGE","VCI_SENSOR_INSPECTION_TOOLS_OBJECT_RESULTS_OBJECTS"}
            };
            _toolHistoryKeyToResultKeyMap.Add("Object", ObjectHistoryKeyToResultConditionToResultKeyMap);
            #endregion

            #region Measure
            // Measure maps three history range keys and GUI_RESULTS_ANGLE, each to a distinct
            // result key.
            Dictionary<string, string> MeasureHistroyKeyToResultConditionToResultKeyMap = new Dictionary<string, string>()
            {
                {"VCI_SENSOR_INSPECTION_TOOLS_MEASURE_HISTORY_RANGES_DISTANCE","VCI_SENSOR_INSPECTION_TOOLS_MEASURE_RESULTS_DISTANCE"},
                {"VCI_SENSOR_INSPECTION_TOOLS_MEASURE_HISTORY_RANGES_DISTANCEX","VCI_SENSOR_INSPECTION_TOOLS_MEASURE_RESULTS_DISTANCEX"},
                {"VCI_SENSOR_INSPECTION_TOOLS_MEASURE_HISTORY_RANGES_DISTANCEY","VCI_SENSOR_INSPECTION_TOOLS_MEASURE_RESULTS_DISTANCEY"},
                {"GUI_RESULTS_ANGLE","VCI_SENSOR_INSPECTION_TOOLS_MEASURE_RESULTS_ANGLE"}
            };
            _toolHistoryKeyToResultKeyMap.Add("Measure", MeasureHistroyKeyToResultConditionToResultKeyMap);
            #endregion
        }
        #endregion        

        #region Static Methods
        /// <summary>
        /// Returns null, not an exception, when the tool name or the history key is missing.
        /// Matching uses the default string comparer, so it is case-sensitive. For example,
        /// ("Blob", "LAYOUT_AREA") gives the blob results key, while ("Bead", "LAYOUT_PASS_COUNT")
        /// gives null because Bead has no such entry. ("blob", "LAYOUT_AREA") also gives null,
        /// because the tool name's case differs.
        /// </summary>
        public static string GetParameterResultKey(string toolName, string historyKey)
        {
            string result = null;
            // The tool name is checked first so an unknown tool yields null rather than a
            // KeyNotFoundException from the indexer.
            if (_toolHistoryKeyToResultKeyMap.Keys.Contains(toolName))
            {
                var conditionToResultKeyMap = _toolHistoryKeyToResultKeyMap[toolName];
                // The same guard on the inner dictionary keeps an unknown history key from
                // throwing.
                if (conditionToResultKeyMap.Keys.Contains(historyKey))
                {
                    result = conditionToResultKeyMap[historyKey];
                }
            }
            return result;
        }
        #endregion
    }
}
