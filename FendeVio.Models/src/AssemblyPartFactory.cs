/*
 * Builds and copies assembly parts: Create makes a part of a given assembly type with quantity
 * one, and DeepCopy starts from Create and then copies the listed fields across.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.Serializers;
using Newtonsoft.Json;
using FendeVio.Models.Assemblies;

namespace FendeVio.Models;

#region AssemblyPart

/// <summary>
/// Creates and copies <see cref="AssemblyPart"/> objects.
/// </summary>
public static class AssemblyPartFactory
{
    public static Type GetTypeFromAssemblyType(AssemblyType assemblyType)
    {
        // Returns the same type for every assembly type; the argument is not read.
        return typeof(FendeVio.Models.Assemblies.AssemblyPart);
    }

    public static AssemblyPart Create(AssemblyType assemblyType)
    {
        return new AssemblyPart(assemblyType)
        {
            Quantity = 1
        };
    }

    public static AssemblyPart DeepCopy(AssemblyPart ap)
    {
        AssemblyPart assemblyPart = AssemblyPartFactory.Create(ap.AssemblyType);

        // Fields not assigned below keep the values the new part got from Create.
        assemblyPart.DisplayPartNumber = ap.DisplayPartNumber;
        assemblyPart.EdgeMinDistance = ap.EdgeMinDistance;
        assemblyPart.ExactLength = ap.ExactLength;
        assemblyPart.LengthAdjustment = ap.LengthAdjustment;
        assemblyPart.Member = ap.Member;
        assemblyPart.Order = ap.Order;
        assemblyPart.PartNumber = ap.PartNumber;
        assemblyPart.Quantity = ap.Quantity;
        assemblyPart.SpacingPartEveryDistance = ap.SpacingPartEveryDistance;
        // Id is copied too, so the copy keeps the source's identity instead of getting a new one.
        assemblyPart.Id = ap.Id;
        return assemblyPart;
    }
}
#endregion
