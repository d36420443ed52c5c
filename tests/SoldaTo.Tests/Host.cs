using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using SoldaTo.Components;
using Xunit;

// The licence flag and the model folder are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SoldaTo.Tests
{
    /// <summary>Does the host's part: sets inputs, solves, reads outputs and messages.</summary>
    static class Host
    {
        /// <summary>
        /// One value per input, in order: a tree goes in by its paths, any other enumerable as a
        /// list at {0}, anything else as one item; null leaves the input empty.
        /// </summary>
        public static T Solve<T>(T component, params object[] inputs) where T : GH_Component
        {
            for (int i = 0; i < inputs.Length; i++)
            {
                IGH_Param param = component.Params.Input[i];
                if (inputs[i] is IGH_DataTree tree)
                {
                    foreach (GH_Path path in tree.Paths)
                        foreach (object item in tree.get_Branch(path)) param.AddVolatileData(path, int.MaxValue, item);
                }
                else if (inputs[i] is IEnumerable list && !(inputs[i] is string))
                {
                    foreach (object item in list) param.AddVolatileData(new GH_Path(0), int.MaxValue, item);
                }
                else if (inputs[i] != null)
                    param.AddVolatileData(new GH_Path(0), 0, inputs[i]);
            }
            component.ComputeData();
            return component;
        }

        /// <summary>Wires every output of one component to the same-numbered inputs of another.</summary>
        public static void Wire(GH_Component from, GH_Component to, int firstInput, int count)
        {
            for (int i = 0; i < count; i++) to.Params.Input[firstInput + i].AddSource(from.Params.Output[i]);
        }

        /// <summary>The Grip Planner run licensed with approach vectors (0, 0, 100).</summary>
        public static GhcGripPlanner Planner(Plane feed, params Plane[] placePlanes)
        {
            VelleNor.LicenseInfo.HasLicense = true;
            var up = new Vector3d(0, 0, 100);
            return Solve(new GhcGripPlanner(), new[] { feed }, new[] { 0 }, placePlanes, up, up);
        }

        public static List<T> Out<T>(this GH_Component component, int index)
        {
            return component.Params.Output[index].VolatileData.Branches.SelectMany(b => b).Cast<T>().ToList();
        }

        public static string Error(this GH_Component component)
        {
            return component.RuntimeMessages(GH_RuntimeMessageLevel.Error).SingleOrDefault();
        }
    }
}
