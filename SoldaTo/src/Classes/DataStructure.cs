/*
 * Flattens Grasshopper data trees of points or angles into single lists, keeping branch order, and
 * records in static fields where each group of branches ends in that flat list. A group is a run
 * of consecutive branches whose paths share the same first index. TreeToListPt writes
 * subBranchCounts and TreeToListAngle writes subBranchAngleCounts, so a caller reads either field
 * only after the matching call, and a later call replaces what an earlier one wrote. PtsToGHPts
 * wraps plain points for Grasshopper.
 */
using Grasshopper.Kernel.Types;
using Grasshopper;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace SoldaTo.Classes
{
    internal class DataStructure
    {
        /// <summary>
        /// Flattened index of the last item in each group; each call of TreeToListPt replaces
        /// subBranchCounts, and each call of TreeToListAngle replaces subBranchAngleCounts.
        /// </summary>
        public static List<int> subBranchCounts;
        /// <summary>
        /// Static, so its value is shared by every caller, and it stays null until TreeToListAngle
        /// has run once.
        /// </summary>
        public static List<int> subBranchAngleCounts;

        // create function which iter the points grasp datatree and return a list of point
        public static List<GH_Point> TreeToListPt(DataTree<GH_Point> pointsDT)
        {
            // Every branch is copied in path order, so an item's flat index equals the number of
            // items in all earlier branches plus its place in its own branch.
            List<GH_Point> finalPointsList = new List<GH_Point>();

            // retrieve data
            int count = pointsDT.BranchCount;
            for (int i = 0; i < count; i++)
            {
                int subCount = pointsDT.Branches[i].Count;
                for (int j = 0; j < subCount; j++)
                {
                    finalPointsList.Add(pointsDT.Branches[i][j]);
                }
            }

            // record each sub-tree count
            int subCountTotal = 0;
            subBranchCounts = new List<int>();
            // Each branch is compared with the next, so the loop stops one short of the last
            // branch and the end of the final group is never recorded. Example: paths {0;0} with 2
            // points, {0;1} with 3 and {1;0} with 4 give running totals 2 then 5, and only index 4
            // is recorded. An empty tree or a single branch leaves the list empty.
            for (int i = 0; i < count - 1; i++)
            {
                // A path with no indices matches neither test below and throws, ending the whole
                // call.
                var thisBranch = pointsDT.Paths[i];
                int numPoints = pointsDT.Branches[i].Count;
                // N outputs
                if (thisBranch.Length > 1)
                {
                    // Path text looks like {0;1}; cutting before the first semicolon leaves {0, so
                    // only the first index is compared.
                    int formerPosTrim = pointsDT.Paths[i].ToString().IndexOf(";");
                    int latterPosTrim = pointsDT.Paths[i + 1].ToString().IndexOf(";");
                    // When the next path has a single index, IndexOf returns -1 and this branch's
                    // items are neither added to the running total nor recorded.
                    if (latterPosTrim > 0)
                    {
                        if (pointsDT.Paths[i].ToString().Substring(0, formerPosTrim) == pointsDT.Paths[i + 1].ToString().Substring(0, latterPosTrim))
                        {
                            subCountTotal = subCountTotal + numPoints;
                        }
                        else
                        {
                            subCountTotal = subCountTotal + numPoints;
                            // Subtracting one turns the running count into the flat index of the
                            // group's last item.
                            subBranchCounts.Add(subCountTotal - 1);
                        }
                    } 
                }
                // 1 output
                else if (thisBranch.Length == 1)
                {
                    // For a one-index path like {3}, cutting before the brace leaves {3; a next
                    // path of {3;0} yields {3;0 and so starts a new group.
                    int formerPosTrim = pointsDT.Paths[i].ToString().IndexOf("}");
                    int latterPosTrim = pointsDT.Paths[i + 1].ToString().IndexOf("}");
                    if (pointsDT.Paths[i].ToString().Substring(0, formerPosTrim) == pointsDT.Paths[i + 1].ToString().Substring(0, latterPosTrim))
                    {
                        subCountTotal = subCountTotal + numPoints;
                    }
                    else
                    {
                        subCountTotal = subCountTotal + numPoints;
                        subBranchCounts.Add(subCountTotal - 1);
                    }
                }
                else
                    throw new Exception("The maximum depth of the input datatree structure is 2");
            }

            return finalPointsList;

        }

        // create function which iter the angles datatree and return a list of angles
        public static List<double> TreeToListAngle(DataTree<double> anglesDT)
        {
            List<double> finalAngleList = new List<double>();

            // retrieve data
            int count = anglesDT.BranchCount;
            for (int i = 0; i < count; i++)
            {
                int subCount = anglesDT.Branches[i].Count;
                for (int j = 0; j < subCount; j++)
                {
                    finalAngleList.Add(anglesDT.Branches[i][j]);
                }
            }

            // record each sub-tree count
            int subCountTotal = 0;
            // The angle groups have a field of their own, so the point groups are kept.
            subBranchAngleCounts = new List<int>();
            // Same grouping pass as in TreeToListPt, with the same rules and limits, but it counts
            // angles and writes subBranchAngleCounts.
            for (int i = 0; i < count - 1; i++)
            {
                var thisBranch = anglesDT.Paths[i];
                int numPoints = anglesDT.Branches[i].Count;
                // N outputs
                if (thisBranch.Length > 1)
                {
                    int formerPosTrim = anglesDT.Paths[i].ToString().IndexOf(";");
                    int latterPosTrim = anglesDT.Paths[i + 1].ToString().IndexOf(";");
                    if (latterPosTrim > 0)
                    {
                        if (anglesDT.Paths[i].ToString().Substring(0, formerPosTrim) == anglesDT.Paths[i + 1].ToString().Substring(0, latterPosTrim))
                        {
                            subCountTotal = subCountTotal + numPoints;
                        }
                        else
                        {
                            subCountTotal = subCountTotal + numPoints;
                            subBranchAngleCounts.Add(subCountTotal - 1);
                        }
                    }
                }
                // 1 output
                else if (thisBranch.Length == 1)
                {
                    int formerPosTrim = anglesDT.Paths[i].ToString().IndexOf("}");
                    int latterPosTrim = anglesDT.Paths[i + 1].ToString().IndexOf("}");
                    if (anglesDT.Paths[i].ToString().Substring(0, formerPosTrim) == anglesDT.Paths[i + 1].ToString().Substring(0, latterPosTrim))
                    {
                        subCountTotal = subCountTotal + numPoints;
                    }
                    else
                    {
                        subCountTotal = subCountTotal + numPoints;
                        subBranchAngleCounts.Add(subCountTotal - 1);
                    }
                }
                else
                    throw new Exception("The maximum depth of the input datatree structure is 2");
            }

            return finalAngleList;

        }

        /// <summary>
        /// pt list to gh_pt list
        /// </summary>
        /// <param name="pts"></param>
        /// <returns></returns>
        public static List<GH_Point> PtsToGHPts(List<Point3d> pts)
        {
            // Input order is kept, so item i of the result wraps pts[i]; a null list throws on
            // Count.
            List<GH_Point> GH_Pts = new List<GH_Point>();
            for (int i = 0; i < pts.Count; i++)
            {
                GH_Point pt = new GH_Point(pts[i]);
                GH_Pts.Add(pt);
            }
            return GH_Pts;
        }
    }
}
