namespace AlleLio.Cryptography.SmartCard.PcSc {
  using System;
  using System.Security.Permissions;
  using System.Runtime.Serialization;

  #region PCSCException

  /// <summary>
  /// Represents errors that occur during chip card management.
  /// </summary>
  ///	<remarks>
  /// To represent PC/SC communications errors, the
  ///	<see cref='PcscException'/>
  /// exception is thrown.
  /// <para>The
  ///	<see cref='System.Exception.Message'/> property
  ///	indicates the reason the exception occurred.</para>
  /// </remarks>
  [Serializable()]
  public class PcscException : System.Exception {
    /// <summary>
    /// Contains the PC/SC error code returned by the exception.
    /// </summary>
    public byte[] ErrorCode;

    /// <summary>
    ///	Initializes a new instance of the
    ///	<see cref='PcscException'/>
    ///	class.
    ///	<para>Issues serializations.</para>
    /// </summary>
    protected PcscException(SerializationInfo info, StreamingContext context) : base(info, context) {
      this.ErrorCode = (byte[])info.GetValue("ErrorCode", typeof(byte[]));
    }

    /// <summary>
    ///	Sets the <see cref='SerializationInfo'/> with information about the exception,
    ///	including the error code.
    /// </summary>
    public override void GetObjectData(SerializationInfo info, StreamingContext context) {
      base.GetObjectData(info, context);
      info.AddValue("ErrorCode", this.ErrorCode, typeof(byte[]));
    }
    
    /// <summary>
    ///	Initializes a new instance of the
    ///	<see cref='PcscException'/>
    ///	class.
    /// </summary>
    public PcscException(String message, byte[] errorCode) : base(message) {
      // The error code holds raw bytes, such as card status words, not a numeric PC/SC code.
      this.ErrorCode = errorCode;
    }
  }
  #endregion
}
