using System;
using System.Linq;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Core.Processing
{
    /// <summary>
    /// A wrapper class around a standard FramingSystem that helps the engine by providing
    /// certain calculated props on the model.
    /// </summary>
    public class FramingSystemProcessingModel : FramingSystem
    {
        // storage variables for calculated properties below
        private double _LeftWallJambProfile;
        private double _RightWallJambProfile;
        private double _VerticalProfile;

        /// <summary>
        /// if set, this will be the profile of a left wall jamb component. If it is not set, this will be the
        /// overall frame profile (the heritage interpretation)
        /// </summary>
        public double LeftWallJambProfile
        {
            get
            {
                GetDefaultAssemblyProfile(ref this._LeftWallJambProfile, AssemblyType.LeftWallJamb);
                return this._LeftWallJambProfile;
            }
        }

        /// <summary>
        /// if set, this will be the profile of the right wall jamb component. If it is not set, this will be the
        /// overall frame profile (the heritage interpretation).
        /// </summary>
        public double RightWallJambProfile
        {
            get
            {
                GetDefaultAssemblyProfile(ref this._RightWallJambProfile, AssemblyType.RightWallJamb);
                return this._RightWallJambProfile;
            }
        }
        /// <summary>
        /// if set, this will be the profile of the vertical transom component. If it is not set, this will be the
        /// overall frame profile (the heritage interpretation).
        /// </summary>
        public double VerticalProfile
        {
            get
            {
                GetDefaultAssemblyProfile(ref this._VerticalProfile, AssemblyType.VerticalTransom);
                return this._VerticalProfile;
            }
        }

        /// <summary>
        /// Lazily resolves a profile. It uses the Order 0 assembly of the given type, and falls
        /// back to the frame Profile when there is none.
        /// </summary>
        private void GetDefaultAssemblyProfile(ref double currentValue, AssemblyType assemblyType)
        {
            // Zero means "not yet resolved", so a resolved value of 0 is looked up again on every
            // read. Once nonzero, the value is cached and later changes to Assemblies or Profile
            // are not seen.
            if (currentValue == 0)
            {
                // The local name says left wall jamb, but it holds whichever assemblyType was
                // requested.
                var leftWallJamb = this.Assemblies.FirstOrDefault(
                   a => a.Type == assemblyType && a.Order == 0);
                if (leftWallJamb != null)
                {
                    currentValue = leftWallJamb.Profile;
                }
                else
                {
                    currentValue = this.Profile;
                }
            }
        }
    }
}
