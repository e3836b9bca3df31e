/*
 * Exception type that only passes its message to the base Exception.
 */
using System;
using GALMEZA.Utilities;

namespace GALMEZA.Hardware.Services
{
	public class DeviceNotFoundException : Exception
    {
        public DeviceNotFoundException ( string message ) : base ( message ) { }
    }
}
