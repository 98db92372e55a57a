/*
 * Serves as the base for the tools that reshape measured point data, and as the factory that turns
 * a comma-separated command into one of them. Each constructed tool, subclasses included, takes
 * the next instance number as its id, and the virtual members do nothing by default.
 * CreateFromCommand reads the first field as a tool type and hands the whole field array to that
 * tool's parser.
 */
using System;

namespace BravaFen
{
    /// <summary>
    /// The Bravodex tool lists all the transformations we can do to our angle and distance data
    /// </summary>
    public class BravodexTool
    {
        internal static int InstanceCount;

        internal int InstanceId;

        internal bool IsActive;

        internal BravodexTool()
        {
            // Incrementing before the assignment gives the first tool id 1, the second id 2, and
            // so on.
            InstanceCount++;

            InstanceId = InstanceCount;
        }

        /// <summary>
        /// Subclasses return their own value, such as 1200 for square up and 1250 for snap XY.
        /// </summary>
        internal virtual int Limit()
        {
            return 0;
        }

        internal virtual bool ModifiesPoints()
        {
            return false;
        }

        public virtual void Calculate(BravodexResult result)
        {
        }

        internal virtual void ConfigureForCalculateInUse(BravodexResult pointsList)
        {
        }

        /// <summary>
        /// Describe returns a one line description of the tool and its settings.
        /// </summary>
        internal virtual string Describe()
        {
            return string.Empty;
        }

        #region BravodexCalcEngine (Public)

        internal static BravodexTool CreateFromCommand(string element, BravodexResult results)
        {
            BravodexTool result = null;
            if (!string.IsNullOrEmpty(element))
            {
                var strArray = element.Split(new char[] { ',' });
                if (strArray != null && strArray.Length >= 1
                    && int.TryParse(strArray[0], out var toolType))
                {
                    // Types 4 and 5 both build a square-up tool. For example, "4,3.5" gives a
                    // range of 3.5, while "4,3.5,x" has three fields and so gets the default range
                    // of 5.
                    switch (toolType)
                    {
                        case 1:
                            result = new BravodexSnapXYTool();
                            break;
                        case 2:
                            result = BravodexMergePointsTool.CreateMergePointsToolFromArgs(strArray, results);
                            break;
                        case 3:
                            result = BravodexCornerExtrapolationTool.CreateCornerToolFromArgs(strArray, results);
                            break;
                        case 4:
                            result = BravodexSquareUpTool.Parse(strArray);
                            break;
                        case 5:
                            result = BravodexSquareUpTool.Parse(strArray);
                            break;
                        case 6:
                            result = BravodexWallExtrapolationTool.BravodexWallExtrapolationToolFromString(strArray);
                            break;
                        case 7:
                            result = BravodexCompleteTool.CreateCompleteToolFromArgs(strArray, results);
                            break;
                        case 8:
                            result = BravodexRotateTranslateTool.ParseFromArgs(strArray);
                            break;
                        case 9:
                            result = new BravodexFlightPointZInterpTool();
                            break;
                    }
                }
            }
            // The result is still null when the element is empty, the type is not an integer from
            // 1 to 9, or a parser returned nothing. Callers therefore always get a tool, and this
            // fallback's Calculate leaves the result unchanged.
            if (result == null)
            {
                result = new BravodexTool();
            }
            return result;
        }
        #endregion /* BravodexCalcEngine (Public) */
    }
}
