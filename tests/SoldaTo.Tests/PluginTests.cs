/*
 * Checks that the plug-in assembly loads with one assembly-info type and a fixed set of components
 * with distinct GUIDs and 24 px icons. Also checks GhcLicense output with the licence flag off and
 * on, and that a licensed component refuses to compute when the flag is off.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using SoldaTo.Components;
using Xunit;

namespace SoldaTo.Tests
{
    public class PluginTests
    {
        [Fact]
        public void PluginLoadsWithEveryComponentAndIcon()
        {
            var assembly = typeof(SoldaToInfo).Assembly;
            // Single throws unless exactly one GH_AssemblyInfo type exists in the assembly.
            var info = (GH_AssemblyInfo)Activator.CreateInstance(assembly.GetTypes().Single(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
            Assert.Equal("SoldaTo", info.Name);

            // Creates every component type through its parameterless constructor. A type without
            // one makes CreateInstance throw.
            var components = assembly.GetTypes().Where(t => typeof(GH_Component).IsAssignableFrom(t))
                .Select(t => (GH_Component)Activator.CreateInstance(t)).ToList();
            Assert.Equal(22, components.Count);
            // Distinct GUIDs matter because Grasshopper identifies components by ComponentGuid.
            Assert.Equal(22, components.Select(c => c.ComponentGuid).Distinct().Count());
            Assert.All(components, c => Assert.Equal(24, c.Icon_24x24.Width));
        }

        [Fact]
        public void LicenseGivesFallbackLineUnlicensed()
        {
            VelleNor.LicenseInfo.HasLicense = false;
            var license = Host.Solve(new GhcLicense());
            // With no licence, the output is a single fallback line.
            Assert.Equal(new[] { "No License Found. Please check your license status on https://www.rhino3d.com/licenses" }, license.Out<string>(0));
        }

        [Fact]
        public void LicenseListsDetailsWhenLicensed()
        {
            VelleNor.LicenseInfo.HasLicense = true;
            VelleNor.LicenseInfo.ProductTitle = "SoldaTo";
            VelleNor.LicenseInfo.LicenseStatus = "Active";
            VelleNor.LicenseInfo.Version = "1.0";
            VelleNor.LicenseInfo.Edition = "Pro";
            VelleNor.LicenseInfo.UserName = "Tester";
            var lines = Host.Solve(new GhcLicense()).Out<string>(0);
            // Eight lines come back, and only the first six are checked, in this order.
            Assert.Equal(8, lines.Count);
            Assert.Equal(new[] { "SoldaTo", "License Status: Active", "License ID: <LICENSE_ID>", "Version: 1.0", "Edition: Pro", "User Name: Tester" }, lines.Take(6));
        }

        [Fact]
        public void LicensedComponentRefusesUnlicensed()
        {
            VelleNor.LicenseInfo.HasLicense = false;
            // Passes null for the second input, so that input stays empty.
            var print = Host.Solve(new GhcVerticalPrinting(), Geometry.Box(3000, 2000, -2000, 100, 100, 50), null, Geometry.P(3000, 2000, -2000),
                10.0, 20.0, 10, 1.0, 50.0, false, Geometry.P(3000, 2000, -1500));
            Assert.Equal("License not found.", print.Error());
            // The licence check stops the solve before any output is set.
            Assert.All(print.Params.Output, p => Assert.Equal(0, p.VolatileData.DataCount));
        }
    }
}
