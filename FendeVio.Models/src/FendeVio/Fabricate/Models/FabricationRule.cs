/*
 * Holds a fabrication rule: the fabrications for a part number and block reference, plus spacing,
 * distance and length settings, stored in MongoDB. ResolveMetBySide turns a stored side into one
 * that fits the assembly type. Meeting-stile types get a fixed side, vertical mullion types accept
 * only Left or Right, and other types accept only Top or Bottom.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Fabricate.Models
{
	[BsonIgnoreExtraElements]
	public class FabricationRule
	{
		public const int CurrentVersion = 1;

		public int Version { get; set; }

		[BsonIgnoreIfNull]
		public string? Description { get; set; }
		
		/// <summary>
		/// The enum is stored as its member name, so renaming a member stops existing documents
		/// from reading back.
		/// </summary>
		[BsonRepresentation(BsonType.String)]
		public HowFabricationApplied HowApplied { get; set; }

		/// <summary>
		/// False and zero values marked BsonIgnoreIfDefault are not written, and they read back as
		/// the same defaults.
		/// </summary>
		[BsonIgnoreIfDefault]
		public bool IsMetBy { get; set; }

		[BsonIgnoreIfDefault]
		public string? AssemblyKey { get; set; }

		[BsonIgnoreIfNull]
		[BsonRepresentation(BsonType.String)]
		public Side? MetBySide { get; set; }

		/// <summary>
		/// Each new instance gets a fresh id of 32 hex digits with no hyphens.
		/// </summary>
		public string Id { get; set; } = Guid.NewGuid().ToString("N");
		public string PartBlockReferenceId { get; set; } = string.Empty;
		public string PartNumber { get; set; } = string.Empty;
		public List<FabricationBase> Fabrications { get; set; } = new List<FabricationBase>();

		public Side GetMetBySide(AssemblyType assemblyType)
		{
			return ResolveMetBySide(MetBySide, assemblyType);
		}

		/// <summary>
		/// The fixed side is checked first and wins over the stored one. Otherwise an invalid or
		/// null side falls back: Top on a vertical mullion gives Left, and null on any other type
		/// gives Bottom.
		/// </summary>
		public static Side ResolveMetBySide(Side? side, AssemblyType assemblyType)
		{
			var fixedSide = FixedMetBySide(assemblyType);
			if (fixedSide.HasValue)
				return fixedSide.Value;

			if (IsVerticalForMetBy(assemblyType))
				return (side == Side.Left || side == Side.Right) ? side.Value : Side.Left;

			return (side == Side.Top || side == Side.Bottom) ? side.Value : Side.Bottom;
		}

		public static Side? FixedMetBySide(AssemblyType assemblyType)
		{
			return assemblyType switch
			{
				AssemblyType.VerticalFrontMullionMettingStile => Side.Right,
				AssemblyType.VerticalFrontFullScreenMettingStile => Side.Right,
				AssemblyType.VerticalBackMullionMettingStile => Side.Left,
				AssemblyType.VerticalBackFullScreenMettingStile => Side.Left,
				_ => null
			};
		}

		public static bool IsVerticalForMetBy(AssemblyType assemblyType)
		{
			return AssemblyBaseWithProfile.IsATypeOfVerticalMullion(assemblyType);
		}

		[BsonIgnoreIfDefault]
		public double DloPointDistance { get; set; }

		[BsonIgnoreIfDefault]
		public bool IsAbsolute { get; set; }

		[BsonIgnoreIfDefault]
		public double DistanceFromEnds { get; set; }

		[BsonIgnoreIfDefault]
		public double Spacing { get; set; }

		[BsonIgnoreIfNull]
		public double? MinDloLength { get; set; }

		[BsonIgnoreIfNull]
		public double? MaxDloLength { get; set; }
	}
}
