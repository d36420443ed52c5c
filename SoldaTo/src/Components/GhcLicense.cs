/*
 * Outputs license details as lines of text, or a single message pointing to the license page when
 * VelleNor.LicenseInfo reports no license. The component takes no inputs, and SolveInstance
 * chooses between the default message and GetLicenseInfo.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace SoldaTo.Components
{
    public class GhcLicense : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the GhcLicense class.
        /// </summary>
        public GhcLicense()
          : base("License", "License",
              "Get License Info via Rhino Cloud Zoo service",
              "JALNORIO", "1_License")
        {
        }


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The only output is an unnamed text list.
            pManager.AddTextParameter("", "" ,"" , GH_ParamAccess.list);

            
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<string> info = new List<string>(){
                "No License Found. Please check your license status on https://www.rhino3d.com/licenses" 
            };

            // The default list is replaced as a whole, so the message never appears alongside the
            // details.
            if (VelleNor.LicenseInfo.HasLicense)
            {
                info = GetLicenseInfo();
            }
            DA.SetDataList(0, info);
          
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SoldaTo.Properties.Resources.letter_l;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("3965ACA8-CCA5-483F-B750-89603C4485F3"); }
        }

        /// <summary>
        /// Builds eight lines: the product title, status, a fixed ID line, version, edition and
        /// user name, followed by a separator and a fixed closing line.
        /// </summary>
        public List<string> GetLicenseInfo()
        {
            List<string> info = new List<string>();
            info.Add(VelleNor.LicenseInfo.ProductTitle);
            info.Add("License Status: " + VelleNor.LicenseInfo.LicenseStatus);
            info.Add("License ID: <LICENSE_ID>");
            info.Add("Version: " + VelleNor.LicenseInfo.Version);
            info.Add("Edition: " + VelleNor.LicenseInfo.Edition);
            info.Add("User Name: " + VelleNor.LicenseInfo.UserName);
            info.Add("-----------------------------");
            info.Add("Contoso Engineering Group");

            return info;
        }
    }
}
