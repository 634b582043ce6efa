/*
 * Text and leader annotation kinds, each labelled by a Description attribute.
 */
using System.ComponentModel;

namespace FendeVio.Models
{
	public enum AnnotationType
	{
		[Description("Text")]
		TextAnnotation,
		[Description("Leader")]
		LeaderAnnotation
	}
}
