/*
 * Builds the view model for an assembly part and picks the subclass from the part's runtime type.
 * The AssemblyType overload first makes a model part through AssemblyPartFactory and then goes
 * through the same type check.
 */
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.Assemblies
{
    public class AssemblyPartViewModelFactory
    {
        public FramingSystems.AssemblyPartViewModel Create(AssemblyType assemblyType)
        {
            AssemblyPart assemblyPart = AssemblyPartFactory.Create(assemblyType);
            return Create(assemblyPart);
        }

        public FramingSystems.AssemblyPartViewModel Create(AssemblyPart assemblyPart)
        {
            FramingSystems.AssemblyPartViewModel viewModel = null;

            // Vertical is tested before horizontal. Anything else, null included, gets the base
            // view model with that part as its Model.
            if (assemblyPart is VerticalAssemblyPart)
            {
                viewModel = new VerticalAssemblyPartViewModel() { Model = (VerticalAssemblyPart)assemblyPart };
            }
            else if (assemblyPart is HorizontalAssemblyPart)
            {
                viewModel = new HorizontalAssemblyPartViewModel() { Model = (HorizontalAssemblyPart)assemblyPart };
            }
            else
            {
                viewModel = new FramingSystems.AssemblyPartViewModel() { Model = assemblyPart };
            }

            return viewModel;
        }
    }
}
