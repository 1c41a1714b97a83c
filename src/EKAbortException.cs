/*
 * Defines an exception type that carries only an optional message.
 */
using System;

namespace RalsaTec
{
	public class EKAbortException : Exception
	{
		public EKAbortException() {
		}
		public EKAbortException(string message) : base(message) { }
	}
} 
