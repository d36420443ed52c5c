/*
 * Writes a text model holding one triangle per named layer into a folder under the home directory.
 * It then solves the robot assembly, print simulation and grip simulation components and
 * identifies each returned or drawn mesh by its first vertex. Each triangle's corner sits at X =
 * 100 × the layer's position in Layers, so a moved vertex is that corner plus the component's
 * offset. WriteModel runs at the start of every test that needs the file, and
 * RobotAssemblyReadsModelLayers deletes the folder to check the missing-file path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;
using SoldaTo.Components;
using Xunit;
using static SoldaTo.Tests.Geometry;

namespace SoldaTo.Tests
{
    public class PreviewTests
    {
        /// <summary>
        /// The order sets each layer's corner X; changing it moves every expected corner.
        /// </summary>
        static readonly string[] Layers = { "printbed", "frame", "Grip::X", "Grip::Y", "Grip::Z::Upper", "Grip::Z::Lower", "Grip::C1", "Grip::A",
            "Grip::C2::On", "Grip::C2::Off", "Print::X", "Print::Y", "Print::Z::Upper", "Print::Z::Lower", "Print::C1", "Print::A", "Print::C2", "Print::Nozzle" };

        static string ModelFolder
        {
            get
            {
                string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                // Asserts that the home folder is the test home, so the test stops here before
                // writing or deleting anywhere else.
                Assert.Equal("/tmp/soldato-tests-home", home);
                return Path.Combine(home, "JALNORIO-GantryRobot");
            }
        }

        /// <summary>The first vertex of the triangle on each layer, where the model file puts it.</summary>
        static Point3d Corner(string layer) { return P(100 * Array.IndexOf(Layers, layer), 0, 0); }

        /// <summary>Writes the model's text form: one triangle on every layer the plug-in reads.</summary>
        static void WriteModel()
        {
            // Each layer becomes an "o" name line, three "v" vertex lines and one face "f 1 2 3".
            Directory.CreateDirectory(ModelFolder);
            var lines = new List<string>();
            foreach (string layer in Layers)
            {
                Point3d c = Corner(layer);
                lines.AddRange(new[] { "o " + layer, $"v {c.X} 0 0", $"v {c.X + 10} 0 0", $"v {c.X} 10 0", "f 1 2 3" });
            }
            File.WriteAllLines(Path.Combine(ModelFolder, "gantry.3dm"), lines);
        }

        /// <summary>
        /// Assumes the geometry is a Mesh; the cast throws otherwise.
        /// </summary>
        static Point3d First(GeometryBase mesh) { return ((Mesh)mesh).Vertices[0]; }

        [Fact]
        public void RobotAssemblyReadsModelLayers()
        {
            WriteModel();
            var robot = Host.Solve(new GhcRobotAssembly());
            // Output 4 holds both Z parts, and output 1 is the single three-vertex triangle.
            Assert.Equal(14, robot.Params.Output.Count);
            Assert.Equal(Corner("printbed"), First(robot.Out<GeometryBase>(0).Single()));
            Assert.Equal(new[] { Corner("Grip::Z::Upper"), Corner("Grip::Z::Lower") }, robot.Out<GeometryBase>(4).Select(First));
            Assert.Equal(Corner("Grip::C2::On"), First(robot.Out<GeometryBase>(7).Single()));
            Assert.Equal(Corner("Print::C2"), First(robot.Out<GeometryBase>(13).Single()));
            Assert.Equal(3, ((Mesh)robot.Out<GeometryBase>(1).Single()).Vertices.Count);

            // Deleting the folder makes the next solve report an error and leaves every output
            // empty.
            Directory.Delete(ModelFolder, true);
            var missing = Host.Solve(new GhcRobotAssembly());
            Assert.NotNull(missing.Error());
            Assert.All(missing.Params.Output, p => Assert.Equal(0, p.VolatileData.DataCount));
        }

        /// <summary>
        /// Records what the component draws into a fresh pipeline, so the test can inspect the
        /// meshes and polylines.
        /// </summary>
        static DisplayPipeline Draw(GH_Component component)
        {
            var display = new DisplayPipeline();
            component.DrawViewportWires(new GH_PreviewArgs(display));
            return display;
        }

        [Fact]
        public void PrintSimulationPosesPrintHeadAtSlider()
        {
            WriteModel();
            var targets = new[] { P(3000, 2000, -2000), P(3010, 2000, -2000), P(3020, 2000, -2000) };
            var zeros = new[] { 0, 0, 0 };
            // The slider value 0.5 over three targets poses the head at the middle one.
            var simulation = Host.Solve(new GhcPrintSimulation(), targets, zeros, zeros, zeros, 0.5);
            Assert.Null(simulation.Error());
            var display = Draw(simulation);

            // Each carriage's offset is the target minus the fixed point.
            Vector3d move = targets[1] - P(7764.5, -33, -741.75);
            var meshes = display.ShadedMeshes.Select(m => m.Key.Vertices[0]).ToList();
            Assert.Equal(8, meshes.Count);
            // The X carriage moves only in X, the Y carriage in X and Y, the upper Z part by half
            // the Z offset and the nozzle by the whole offset.
            Assert.Contains(Corner("Print::X") + new Vector3d(move.X, 0, 0), meshes);
            Assert.Contains(Corner("Print::Y") + new Vector3d(move.X, move.Y, 0), meshes);
            Assert.Contains(Corner("Print::Z::Upper") + new Vector3d(move.X, move.Y, move.Z / 2), meshes);
            Assert.Contains(Corner("Print::Nozzle") + move, meshes);
            var path = display.Polylines.Single();
            Assert.Equal(System.Drawing.Color.Green.ToArgb(), path.Value.ToArgb());
            // The green path runs only through the targets up to the slider's position.
            Assert.Equal(targets.Take(2), path.Key);
        }

        [Fact]
        public void GripSimulationShowsGripperOpenOrClosed()
        {
            WriteModel();
            var planner = Host.Planner(At(2000, 1000, -2000), At(3000, 1000, -2000));
            Func<double, GhcGripSimulation> simulate = slider =>
            {
                var simulation = new GhcGripSimulation();
                // Planner outputs 0 to 5 feed inputs 0 to 5. The six nulls leave them to those
                // sources, and the slider goes in last.
                Host.Wire(planner, simulation, 0, 6);
                return Host.Solve(simulation, null, null, null, null, null, null, slider);
            };
            var carrying = simulate(0.5);
            Assert.Null(carrying.Error());
            Vector3d move = P(3000, 1000, -1900) - P(-382.5, 0, -734);
            // Output 0 is the Grip::X mesh, moved only in X.
            Assert.Equal(Corner("Grip::X") + new Vector3d(move.X, 0, 0), carrying.Out<Mesh>(0).Single().Vertices[0]);
            // With the part held, output 5 is the closed C2 mesh moved by the whole offset.
            Assert.Equal(Corner("Grip::C2::On") + move, carrying.Out<Mesh>(5).Single().Vertices[0]);
            var display = Draw(carrying);
            Assert.Equal(7, display.ShadedMeshes.Count);
            Assert.Equal(79, display.Polylines.Single().Key.Count);

            var start = simulate(0);
            // At slider 0, output 5 is the open C2 mesh instead.
            Assert.Equal(Corner("Grip::C2::Off") + (P(2000, 1000, -1900) - P(-382.5, 0, -734)), start.Out<Mesh>(5).Single().Vertices[0]);

            var zeros = new[] { 0, 0 };
            // Direct lists of two points with zero angles; {0} and {1} are given as the two index
            // lists, and the slider is 1.
            var twoPoints = Host.Solve(new GhcGripSimulation(), new[] { P(2000, 1000, -1900), P(2010, 1000, -1900) }, zeros, zeros, zeros, new[] { 0 }, new[] { 1 }, 1.0);
            // The drawn path is exactly the two input points.
            Assert.Equal(new[] { P(2000, 1000, -1900), P(2010, 1000, -1900) }, Draw(twoPoints).Polylines.Single().Key);
        }
    }
}
