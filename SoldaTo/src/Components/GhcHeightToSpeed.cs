/*
 * Computes a feedrate for each print point from how far the point sits above the layer below it:
 * points higher than the neutral layer height get slower speeds and lower points get faster ones.
 * SolveInstance renumbers the curve tree into consecutive branches and splits the flat target list
 * into layers using the new-layer indices. For each layer after the first, it measures each
 * point's distance to the curve with the same index in the layer below and scales the neutral
 * speed by it. IsPtOnCurve decides whether a point is measured itself or replaced by the last
 * point found on the current curve.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;


// <Custom using> 
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Linq;
// </Custom using> 

namespace SoldaTo.Components
{
    public class GhcHeightToSpeed : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the GhcHeightToSpeed class.
        /// </summary>
        public GhcHeightToSpeed()
          : base("Heights To Speeds", "HeightsToSpeeds",
              "Create interpolating print speeds in relation to layer heights",
              "JALNORIO", "7-Util")
        {
        }


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Print Paths", "PrintPath", "Print path", GH_ParamAccess.tree);
            pManager.AddPointParameter("TargetPts", "TargetPts", "The division points on each print path", GH_ParamAccess.list);

            // The values are read as LayerInfo objects, and only their LayerIndex is used.
            pManager.AddGenericParameter("NewLayer Indices", "NewLayerIndices", "Indices to insert new layer text. Layer starts from 1 not 0!", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Print Speed", "PrintSpeed", "Neutral print speed ", GH_ParamAccess.item);
            pManager.AddNumberParameter("Layer Height", "LayerHeight", "Neutral layer height ", GH_ParamAccess.item);


        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("AdjustedSpeeds", "AdjustedSpeeds", "AdjustedSpeeds", GH_ParamAccess.list);

        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_Curve> paths;
            List<Point3d> target = new List<Point3d>();
            List<int> newLayerIx = new List<int>();
            List<Classes.LayerInfo> newLayers = new List<Classes.LayerInfo>();
            int rate = 0;
            double layerheight = double.NaN;



            DA.GetDataTree<GH_Curve>("Print Paths", out paths);
            DA.GetDataList<Point3d>("TargetPts", target);
            DA.GetDataList<Classes.LayerInfo>("NewLayer Indices", newLayers);
            newLayerIx.AddRange(newLayers.Select(layer => layer.LayerIndex));
            DA.GetData<int>("Print Speed", ref rate);
            DA.GetData<double>("Layer Height", ref layerheight);

            DataTree<Curve> cs = new DataTree<Curve>();

            int j = 0;
            // Branches are renumbered 0, 1, 2… in the order the tree lists them, so branch i of cs
            // is the i-th layer whatever the original path names were.
            foreach (GH_Path path in paths.Paths)
            {
                var list = paths.get_DataList(path);

                for (int i = 0; i < list.Count; i++)
                {

                    Curve curve = list[i].Value;

                    cs.Add(curve, new GH_Path(j));
                }
                j++;
            }
            DataTree<Point3d> tr_targetPts = new DataTree<Point3d>();
            // Layer 0 takes target indices below newLayerIx[0], and layer i takes the range
            // [newLayerIx[i-1], newLayerIx[i]). With indices {20, 45}, points 0–19 form layer 0
            // and points 20–44 form layer 1, while points from 45 on fall into no layer.
            for (int i = 0; i < newLayerIx.Count; i++)
            {
                for (int j1 = 0; j1 < target.Count; j1++)
                {
                    // For i == 0, a point at or past newLayerIx[0] fails both tests. The && stops
                    // the else-if before it reads newLayerIx[i - 1], which would be out of range.
                    if (i == 0 && j1 < newLayerIx[0])
                    {

                        tr_targetPts.Add(target[j1], new GH_Path(i));
                        continue;
                    }
                    else if (j1 < newLayerIx[i] && j1 >= newLayerIx[i - 1])
                    {

                        tr_targetPts.Add(target[j1], new GH_Path(i));
                    }
                }


            }
            List<double> output = new List<double>();
            int outputCount = 0;

            for (int i = 0; i < cs.BranchCount; i++)
            {
                double minH = double.NaN;
                // Every point of a layer is visited once per curve in that layer, so a layer with
                // 2 curves and 20 points adds 40 speeds.
                for (int curveIndex = 0; curveIndex < cs.Branch(i).Count; curveIndex++)
                {
                    // ix keeps the last point found on the curve, so a point that is off its curve
                    // is measured using that point, or the layer's first point before any.
                    int ix = 0;
                    for (int j1 = 0; j1 < tr_targetPts.Branch(i).Count; j1++)
                    {
                        // The first layer has nothing below it, so each of its points gets the
                        // neutral rate unchanged.
                        if (i == 0)
                        {
                            output.Add(rate);
                            outputCount++;
                        }
                        else
                        {
                            double lowerCurve_t;
                            // The curve with the same index in the layer below is used, so the
                            // lower layer needs at least as many curves as this one.
                            Curve lowerCurve = cs.Branch(i - 1)[curveIndex];
                            lowerCurve.ClosestPoint(tr_targetPts.Branch(i)[j1], out lowerCurve_t);

                            Point3d lower_pt = lowerCurve.PointAt(lowerCurve_t);


                            if (IsPtOnCurve(cs.Branch(i)[curveIndex],tr_targetPts.Branch(i)[j1])) 
                            {
                                minH = tr_targetPts.Branch(i)[j1].DistanceTo(lower_pt);
                                ix = j1;
                            }

                            else
                            {
                                double ct2;

                                lowerCurve.ClosestPoint(tr_targetPts.Branch(i)[ix], out ct2);
                                lower_pt = lowerCurve.PointAt(ct2);
                                minH = tr_targetPts.Branch(i)[ix].DistanceTo(lower_pt);

                            }


                            // When minH reaches twice the neutral height, speedFactor drops to 0
                            // or below. The warning is raised, but the resulting value is still
                            // added.
                            if (minH >= (layerheight * 2))
                            {
                                // outputCount is the position that the speed about to be added
                                // will take in the output.
                                string notice = string.Format("Max layer height is 2 times of neutral layer height. Layer height too high at index {0}", outputCount);

                                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, notice);
                            }

                            // The factor is (2h0 − h) / h0. With a neutral height of 2 and a
                            // measured 2.5 it is 0.75, so 1000 becomes 750. At 1.5 it is 1.25,
                            // giving 1250, and at exactly 2 the speed is unchanged.
                            double speedFactor = (layerheight - minH + layerheight) / layerheight;
                            double tempValue = rate * speedFactor;
                            // Math.Round rounds midpoints to the even neighbour, so 762.5 becomes
                            // 762.
                            output.Add(Math.Round(tempValue));
                            outputCount++;
                        }
                    }
                }
            }


            // Repeats the last speed so the list ends with one extra entry. This throws if no
            // speeds were produced.
            output.Add(output[output.Count-1]);
            DA.SetDataList(0, output);
        }
        public bool IsPtOnCurve(Curve crv, Point3d pt)
        {
            
            double value;
            crv.ClosestPoint(pt, out value);
            Point3d curvePt = crv.PointAt(value);
            double dis = pt.DistanceTo(curvePt);
            // A point farther than 0.05 model units from its closest curve point counts as off the
            // curve.
            if (dis > 0.05) return false;
            return true;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SoldaTo.Properties.Resources.arrows;
            }
        }


        public override Guid ComponentGuid
        {
            get { return new Guid("F09F1498-93E3-4F09-89F7-7913B601E8E5"); }
        }
    }
}
