/*
 * Picks the concrete assembly view model for an assembly model by its runtime type. There is one
 * entry point for framing systems, one for door leaf systems and one for door frame systems. Each
 * method tests types in order and throws ArgumentException for any type it does not handle.
 */
using System;
using System.Collections.Generic;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.Assemblies
{
	public static class AssemblyViewModelFactory
	{
		public static IFramingSystemAssemblyViewModel CreateForFramingSystem(AssemblyBase assembly, FramingSystems.FramingSystemViewModel parentSystem, bool useMetricValidation, IEnumerable<Part> parts)
		{
			// The FramingSystemAssembly test comes last, so a model that also matches one of the
			// earlier types gets the more specific view model.
			if (assembly is ReceptorAssembly receptor)
			{
				return new ReceptorAssemblyViewModel(receptor, parentSystem, useMetricValidation, parts);
			}
			else if (assembly is HorizontalAssembly horizontal)
			{
				return new HorizontalAssemblyViewModel(horizontal, parentSystem, useMetricValidation, parts);
			}
			else if (assembly is VerticalAssembly vertical)
			{
				return new VerticalAssemblyViewModel(vertical, parentSystem, useMetricValidation, parts);
			}
			else if (assembly is FramingSystemAssembly system)
			{
				return new StandardAssemblyViewModel(system, parentSystem, useMetricValidation, parts);
			}
			else
			{
				throw new ArgumentException($"assembly type '{assembly.GetType().Name}' is not handled by the CreateForFramingSystem()");
			}
		}

		public static IAssemblyViewModel CreateForDoorLeafSystem(AssemblyBase assembly, bool useMetricValidation, IEnumerable<Part> parts)
		{
			if (assembly is DoorLeafAssembly doorLeafAssembly)
			{
				return new DoorLeafAssemblyViewModel(doorLeafAssembly, useMetricValidation, parts);
			}
			else if (assembly is MidRailAssembly midRailAssembly)
			{
				return new MidRailAssemblyViewModel(midRailAssembly, useMetricValidation, parts);
			}
			else
			{
				throw new ArgumentException($"assembly type '{assembly.GetType().Name}' is not handled by the CreateForFramingSystem()");
			}
		}

		public static IAssemblyViewModel CreateForDoorFrameSystem(AssemblyBase assembly, bool useMetricValidation, IEnumerable<Part> parts)
		{
			// Any model that is not a DoorFrameAssembly falls through to the exception.
			if (assembly is DoorFrameAssembly doorFrameAssemblyBase)
			{
				// Both branches wrap the same model with the same validator; only the resulting
				// class differs.
				if (assembly.Type == AssemblyType.Frame || assembly.Type == AssemblyType.Lockhead || assembly.Type == AssemblyType.DoorSill || assembly.Type == AssemblyType.Threshold)
				{
					// Note, there is no glass stops on a frame, locakhead, sill, or threshold, so we don't add them to the Searchable list of assemblies.
					return new DoorFrameAssemblyViewModel(doorFrameAssemblyBase, useMetricValidation, parts);
				}
				else
				{
					// these assemblies need to be searchable for the assembly that refers to it as it's glass stop.
					return new DoorFrameComponentWithProfileViewModel(doorFrameAssemblyBase, useMetricValidation, parts);
				}
			}
			else
			{
				throw new ArgumentException($"assembly type '{assembly.GetType().Name}' is not handled by the CreateForFramingSystem()");
			}
		}
	}
}
