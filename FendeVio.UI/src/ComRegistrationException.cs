/*
 * Exception type hidden from COM that carries a message and inner exception, and supports
 * serialization through its protected constructor.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace FendeVio.UI
{
	[ComVisible(false)]
	[Serializable]
	public class ComRegistrationException : Exception
	{
		public ComRegistrationException()
		{
		}

		public ComRegistrationException(string message, Exception inner) : base(message, inner)
		{
		}

		protected ComRegistrationException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}}
}
