using System;

namespace CybeLor.AppSuite.Scripting.Testing;

/// <summary>
/// Context for testing CLR array functionalities.
/// </summary>
public interface IClrArrayTestContext : IContext
{
    /// <summary>
    /// Create byte array with given size.
    /// </summary>
    /// <param name="count">Size.</param>
    /// <returns>Byte array.</returns>
    byte[] CreateByteArray(int count);

    /// <summary>
    /// Create UInt16 array with given size.
    /// </summary>
    /// <param name="count">Size.</param>
    /// <returns>UInt16 array.</returns>
    UInt16[] CreateUInt16Array(int count);

    /// <summary>
    /// Fill certain byte array with automatic sequence number.
    /// </summary>
    /// <param name="buffer">Byte array.</param>
    /// <param name="offset">Starting index.</param>
    /// <param name="count">Number of items to fill.</param>
    /// <returns>Number of actually filled items.</returns>
    int FillByteArray(byte[] buffer, int offset, int count);

    /// <summary>
    /// Fill certain UInt16 array with automatic sequence number.
    /// </summary>
    /// <param name="buffer">UInt16 array.</param>
    /// <param name="offset">Starting index.</param>
    /// <param name="count">Number of items to fill.</param>
    /// <returns>Number of actually filled items.</returns>
    int FillUInt16Array(UInt16[] buffer, int offset, int count);

    /// <summary>
    /// Join byte array with separator.
    /// </summary>
    /// <param name="buffer">Byte array.</param>
    /// <param name="offset">Starting index.</param>
    /// <param name="count">Number of items to join.</param>
    /// <returns>Joined string.</returns>
    String JoinByteArray(byte[] buffer, int offset, int count);

    /// <summary>
    /// Join UInt16 array with separator.
    /// </summary>
    /// <param name="buffer">UInt16 array.</param>
    /// <param name="offset">Starting index.</param>
    /// <param name="count">Number of items to join.</param>
    /// <returns>Joined string.</returns>
    String JoinUInt16Array(UInt16[] buffer, int offset, int count);
}
