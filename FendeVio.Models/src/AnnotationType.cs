/*
 * Annotation kinds, labelled "Text" and "Leader" through Description attributes.
 */
using System.ComponentModel;

namespace FendeVio.Models;

public enum AnnotationType
{
	[Description("Text")]
	TextAnnotation,

	[Description("Leader")]
	LeaderAnnotation
}
