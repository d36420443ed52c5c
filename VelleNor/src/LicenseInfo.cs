/*
 * Holds process-wide license and product details in static properties that any caller can set,
 * starting with no license and a disabled status.
 */
using System;

namespace VelleNor
{
    public class LicenseInfo
    {
        /// <summary>
        /// Read-only, with a fixed value; unlike the other properties it has no setter.
        /// </summary>
        static public string LicenseId { get { return @"00000000-0000-0000-0000-000000000000"; } }

        static public string Edition { get; set; }

        static public string Version { get; set; }

        static public string ProductTitle { get; set; }

        static public string UserName { get; set; }

        static public bool HasLicense { get; set; } = false;

        static public string LicenseStatus { get; set; } = "License Disabled";
    }
}
