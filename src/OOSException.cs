/*
 * Exception type that carries only a message string to the base Exception.
 */
using System;

public class OOSException : Exception {
	public OOSException(string msg) : base(msg) {
		
	}
}
