/*
 * Runs the G-code writer components through the shared `Host` helper and checks the lines they
 * emit. Small builders set up the inputs: `Print` for the print writers, `Planner` and `Wired` for
 * the grip writers, and `PrintAndGrip` for the collaboration component. The tests compare exact
 * line sequences, feed headers, error messages and time outputs. One test also checks number
 * formatting under a comma-decimal culture, and the last one checks that programs are saved to
 * disk.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Grasshopper.Kernel;
using Rhino.Geometry;
using SoldaTo.Classes;
using SoldaTo.Components;
using Xunit;
using static SoldaTo.Tests.Geometry;

namespace SoldaTo.Tests
{
    public class WriterTests
    {
        /// <summary>
        /// Three points 10 mm apart along X, giving a 20 mm printed path that the time check at
        /// output 2 relies on.
        /// </summary>
        static readonly Point3d[] Targets = { P(3000, 2000, -2000), P(3010, 2000, -2000), P(3020, 2000, -2000) };

        /// <summary>
        /// Passes one layer covering indices 0 to 2 and a header line of `;custom`. It sets 1500
        /// and 6000 as the print and rapid feeds, which the header checks confirm. `dynamicSpeeds`
        /// is empty unless a test passes values, and then its length must match the three targets.
        /// </summary>
        static T Print<T>(T writer, params int[] dynamicSpeeds) where T : GH_Component
        {
            var zeros = Values(0, 0, 0);
            return Host.Solve(writer, Targets, zeros, zeros, zeros, new[] { -1 }, new[] { -1 }, new[] { 0 }, new[] { 2 }, new[] { new LayerInfo(0, 2, true) },
                1500, 6000, 1.0, 2.0, 0.0, P(0, 0, 0), 0, new[] { ";custom" }, dynamicSpeeds);
        }

        /// <summary>
        /// Picks at X2000 and places at `placeX`, both at Z-2000; the grip tests expect a hover 100
        /// mm above each plane (Z-1900).
        /// </summary>
        static GhcGripPlanner Planner(double placeX) { return Host.Planner(At(2000, 1000, -2000), At(placeX, 1000, -2000)); }

        /// <summary>
        /// Feeds the strategy component's output 0 into the writer's input 6 before solving. The
        /// six null entries pad the argument list ahead of `rest`.
        /// </summary>
        static T Wired<T>(T writer, GH_Component strategy, params object[] rest) where T : GH_Component
        {
            Host.Wire(strategy, writer, 0, 6);
            return Host.Solve(writer, new object[6].Concat(rest).ToArray());
        }

        [Fact]
        public void PrintWriterAbsWritesAbsoluteProgram()
        {
            var writer = Print(new GhcPrintWriterAbs());
            var code = writer.Out<string>(0);
            Assert.Contains("PRINT_FEED=1500  ; Feed - rate(mm/min) ", code);
            Assert.Contains("RAPID_FEED=6000; Rapid feed-rate(mm/min) ", code);
            int first = code.IndexOf("G1F = RAPID_FEED X3000 Y2000 Z-2000 C1=0 A1=0");
            Assert.True(first > 0);
            // After the second move the program must close layer 2, then switch the wire feeder
            // off, then switch printing off, in exactly that order.
            Assert.Equal(new[] { "G1 X3010 Y2000 Z-2000 C1=0 A1=0", "G1 X3020 Y2000 Z-2000 C1=0 A1=0", "LAYER(2)", "WIRE_FEEDER_OFF", "PRINT_OFF" }, code.SkipWhile(l => l != "G1 X3010 Y2000 Z-2000 C1=0 A1=0").Take(5));
            // The wire feeder may only start after the rapid approach to the first target.
            Assert.True(code.IndexOf("WIRE_FEEDER_ON") > first);
            Assert.Equal("N289 ;", code.Last());
            // The expected value is the 20 mm path divided by the 1500 print feed, about 0.013333,
            // checked to nine places.
            Assert.Equal(20.0 / 1500, writer.Out<double>(2).Single(), 9);
            Assert.Null(writer.Error());

            // Four dynamic speeds against three targets must be rejected with this message rather
            // than printed.
            Assert.Equal("Data lengths are required to be the same for dynamic speeds and target points", Print(new GhcPrintWriterAbs(), 1, 2, 3, 4).Error());

            // A = 45 degrees swings the nozzle tip by (0, 394.57, 163.43), so every point is moved back by that much.
            var zeros = Values(0, 0, 0);
            var tilted = Host.Solve(new GhcPrintWriterAbs(), Targets, zeros, Values(45, 45, 45), zeros, new[] { -1 }, new[] { -1 }, new[] { 0 }, new[] { 2 },
                new[] { new LayerInfo(0, 2, true) }, 1500, 6000, 1.0, 2.0, 0.0, P(0, 0, 0), 0).Out<string>(0);
            // Worked through: Y 2000 - 394.57 = 1605.43 and Z -2000 - 163.43 = -2163.43.
            Assert.Contains("G1 X3010 Y1605.43 Z-2163.43 C1=0 A1=45", tilted);
            Assert.Contains("G1 X3020 Y1605.43 Z-2163.43 C1=0 A1=45", tilted);
        }

        [Fact]
        public void GCodeKeepsDecimalPointsUnderCommaCulture()
        {
            // The current culture is saved here and restored in `finally`, so a failure cannot
            // leave the German culture set for other tests.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // In de-DE the decimal separator is a comma, so these asserts prove the writers emit
            // '.' regardless of culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var zeros = Values(0, 0);
                var code = Host.Solve(new GhcPrintWriterAbs(), new[] { P(3000, 2000, -2000), P(3010.25, 2000, -2000) }, zeros, zeros, zeros, new[] { -1 }, new[] { -1 }, new[] { 0 },
                    new[] { 1 }, new[] { new LayerInfo(0, 1, true) }, 1500, 6000, 1.5, 2.0, 0.0, P(0, 0, 0), 0).Out<string>(0);
                Assert.Contains("C_RATE=1.5  ; MAI_PUMP_SPEED(l/ min)", code);
                Assert.Contains("G1 X3010.25 Y2000 Z-2000 C1=0 A1=0", code);
                // The pause component's offset vector must also be formatted with a decimal point.
                var pause = Host.Solve(new GhcPrintPause(), new[] { "LAYER(1)" }, new[] { 1 }, new Vector3d(0.5, 0, 0)).Out<string>(0);
                Assert.Contains("G1 X0.5 Y0 Z0 ", pause);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void PrintWriterIncWritesIncrementalMoves()
        {
            var code = Print(new GhcPrintWriterInc()).Out<string>(0);
            Assert.Equal(";custom", code[0]);
            Assert.Contains("G1F = RAPID_FEED X3000 Y2000 Z-2000 C1=0 A1=0", code);
            // In incremental mode each 10 mm step in X becomes the same relative line, so it
            // appears once per remaining target.
            Assert.Equal(2, code.Count(l => l == "G1 X10 Y0 Z0 C1=0 A1=0"));
            Assert.Contains("G91; Incremental mode", code);
        }

        [Fact]
        public void GripWriterAbsWritesGripProgram()
        {
            var writer = Wired(new GhcGripWriterAbs(), Planner(3000), 2, 3000, P(0, 0, 0), P(0, 0, 0), new[] { ";custom" });
            var code = writer.Out<string>(0);
            Assert.Equal(";custom", code[0]);
            // Expected order: pick in G55 with approach, descend, close and a dwell equal to the
            // delay input of 2, then retreat. After that the program switches to G54, approaches
            // and descends at the place plane, opens and dwells again.
            Assert.Equal(new[] { "G55", "G1 X2000 Y1000 Z-1900 ", "C1=0 A1=0 C2=0", "G1 X2000 Y1000 Z-2000 ", "C1=0 A1=0 C2=0", "GRIPPER_CLOSE", "G4F2",
                "G1 X2000 Y1000 Z-1900 ", "C1=0 A1=0 C2=0", "G54", "G1 X3000 Y1000 Z-1900 ", "C1=0 A1=0 C2=0", "G1 X3000 Y1000 Z-2000 ", "C1=0 A1=0 C2=0", "GRIPPER_OPEN", "G4F2" },
                code.SkipWhile(l => l != "G55").Take(16));
            Assert.Equal(2400.0 / 3000, writer.Out<double>(2).Single(), 9);

            // A negative delay must produce this error.
            Assert.Equal("Delay time cannot be negative numbers", Wired(new GhcGripWriterAbs(), Planner(3000), -1, 3000, P(0, 0, 0), P(0, 0, 0)).Error());
        }

        [Fact]
        public void GripWriterIncWritesIncrementalGripProgram()
        {
            var code = Wired(new GhcGripWriterInc(), Planner(3000), 3000, P(0, 0, 0), new[] { ";custom" }).Out<string>(0);
            // After one absolute rapid move to the hover point, G91 makes the later moves
            // relative. They go down 100, back up 100, then across 1000 (3000 - 2000). No delay is
            // passed here, and the dwell is G4F0.
            Assert.Equal(new[] { "G1F = RAPID_FEED X2000 Y1000 Z-1900 ", "C1=0 A1=0 C2=0", "G91     ;Incremental mode", "", "G1 X0 Y0 Z-100 ", "C1=0 A1=0 C2=0", "GRIPPER_CLOSE", "G4F0",
                "G1 X0 Y0 Z100 ", "C1=0 A1=0 C2=0", "G1 X1000 Y0 Z0 " }, code.SkipWhile(l => !l.StartsWith("G1F = RAPID_FEED")).Take(11));
            Assert.Contains("GRIPPER_OPEN", code);
        }

        [Fact]
        public void GripWriterSelfDefinedClosesThenOpens()
        {
            // Sets a static flag shared by every test in the process before the self-defined
            // component runs.
            VelleNor.LicenseInfo.HasLicense = true;
            var planes = new[] { At(1000, 1000, -2000), At(2000, 1000, -2000) };
            var grip = Host.Solve(new GhcSelfDefinedGripping(), planes, new[] { planes[0].Origin }, new[] { planes[1].Origin });
            var code = Wired(new GhcGripWriterSelfDefined(), grip, 1, 3000, new[] { ";custom" }).Out<string>(0);
            Assert.Equal(new[] { "G1 X1000 Y1000 Z-2000 ", "C1=0 A1=0 C2=-90", "GRIPPER_CLOSE", "G4F1", "G1 X2000 Y1000 Z-2000 ", "C1=0 A1=0 C2=-90", "GRIPPER_OPEN", "G4F1" },
                code.SkipWhile(l => !l.StartsWith("G1 X1000")).Take(8));
        }

        /// <summary>
        /// Builds a print program with a hop between layers 1 and 2 (`PRINT_OFF`, extruder stop,
        /// rapid). It packages the gripper plan and hands both to the collaboration component, with
        /// the print point at `printX`.
        /// </summary>
        static GhcPrintAndGrip PrintAndGrip(double printX)
        {
            var packager = new GhcGripPackager();
            Host.Wire(Planner(3000), packager, 1, 6);
            Host.Solve(packager, 1);
            var print = new[] { "LAYER(1)", "G1 X1", "G1 X2", "PRINT_OFF", "M69; CONRETE_EXTRUDER_STOP", "G1F=RAPID_FEED", ";", "LAYER(2)", "G1 X3" };
            var collaboration = new GhcPrintAndGrip();
            collaboration.Params.Input[2].AddSource(packager.Params.Output[0]);
            return Host.Solve(collaboration, print, new[] { P(printX, 2000, -2000) }, null, P(2000, 0, 0), P(2500, 0, 0), P(3000, 0, 0), 3000, 1, "/_N_WKS_DIR/", "PART", new[] { ";custom" });
        }

        [Fact]
        public void PrintAndGripWritesBothPrograms()
        {
            var collaboration = PrintAndGrip(3000);
            var print = collaboration.Out<string>(0);
            var grip = collaboration.Out<string>(1);
            int handOver = print.IndexOf(";---------- START COL ---------");
            Assert.True(handOver > print.IndexOf("LAYER(1)") && handOver < print.IndexOf("LAYER(2)"));
            // The block replaces the hop's extruder stop and ends by resuming in G54 before the hop goes on.
            Assert.Equal(new[] { "G1 X2", "PRINT_OFF", "" }, print.Skip(handOver - 3).Take(3));
            // Seven lines after the marker, the block ends in G54 with print feed. The hop's rapid
            // move and the layer-2 marker follow, and the extruder-stop line is gone.
            Assert.Equal(new[] { "G54 G90 G1 F=PRINT_FEED", "G1F=RAPID_FEED", ";", "LAYER(2)" }, print.Skip(handOver + 7).Take(4));
            Assert.Contains("PRINT_X_MAX=1000 ;maximum x position of overall printing reference to G54 X0", print);
            Assert.Contains("WAITM(2,1,2);trig gripper to continue", print);
            int insert = grip.IndexOf(";INSERT AT LAYER(1)");
            // The grip program's insertion marker must come after the custom header.
            Assert.True(insert > grip.IndexOf(";custom"));
            Assert.Equal(new[] { "G55", "G1 X-1000 Y1000 Z-1900 C1=0 A1=0 C2=0" }, grip.Skip(insert).SkipWhile(l => l != "G55").Take(2));
            Assert.Contains("GRIPPER_CLOSE", grip);
            // The grip program must end with M30.
            Assert.Equal("M30", grip.Last());

            // With the print point at X1000, below the allowed range of 1630 to 5553, the
            // component reports an error instead of writing.
            Assert.Equal("X too small detected. To use collaborative print&Grip, X coordinate must be between x1630 - x5553.", PrintAndGrip(1000).Error());
        }

        [Fact]
        public void SaveProgramWritesNumberedFileWhenSwitchedOn()
        {
            // A GUID makes the folder unique, so runs cannot collide with each other or with
            // leftover folders.
            string folder = Path.Combine(Path.GetTempPath(), "soldato-save-" + System.Guid.NewGuid().ToString("N"));
            Host.Solve(new GhcSaveProgram(), false, folder, "part", new[] { "G1 X1", "G1 X2" });
            // With the switch off nothing is written, and the folder is not even created.
            Assert.False(Directory.Exists(folder));

            Host.Solve(new GhcSaveProgram(), true, folder, "part", new[] { "G1 X1", "G1 X2" });
            // Lines are numbered from N100 in steps of one and saved as `part.mpf`.
            Assert.Equal(new[] { "N100 G1 X1", "N101 G1 X2" }, File.ReadAllLines(Path.Combine(folder, "part.mpf")));
            // Removes the folder and its file so temp space is not left behind.
            Directory.Delete(folder, true);
        }
    }
}
