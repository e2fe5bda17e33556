using System;
using System.IO;

namespace SevenZip
{
    #region ICoder

    /// <summary>
    /// Identifiers of the coder properties.
    /// </summary>
    public enum CoderPropID
    {
    }

    /// <summary>
    /// The ICodeProgress interface
    /// </summary>
    public interface ICodeProgress
    {
        /// <summary>
        /// Callback progress function
        /// </summary>
        /// <param name="inSize">
        /// If input size is unknown, then inSize = null
        /// </param>
        /// <param name="outSize">
        /// if output size is unknown, then outSize = null
        /// </param>
        /// <remarks>
        ///Return errors:
        ///paOperationAborted
        ///</remarks>
        void SetProgress(Int64 inSize, Int64 outSize);
    }
    /// <summary>
    /// The methods in this interface set decoding properties.
    /// </summary>
    public interface ISetDecoderProperties
    {
        /// <summary>
        /// Sets decoding properties.
        /// </summary>
        /// <param name="properties">Specifies the property buffer.</param>
        /// <remarks>
        /// Return errors:
        /// paInvalidParam
        /// paOutOfMemory
        /// </remarks>
        void SetDecoderProperties(byte[] properties);
    }
    /// <summary>
    /// The methods in this interface set encoding properties.
    /// </summary>
    public interface ISetCoderProperties
    {
        /// <summary>
        /// Sets encoding properties.
        /// </summary>
        /// <param name="propIDs">Array of encoding properties identifiers.</param>
        /// <param name="properties">Array of the setting encoding properties.</param>
        void SetCoderProperties(CoderPropID[] propIDs, object[] properties);
    }
    /// <summary>
    /// Writes decoding properties to the coded stream after encoding.
    /// </summary>
    public interface IWriteCoderProperties
    {
        /// <summary>
        /// Writes decoding properties to the coded stream after encoding.
        /// </summary>
        /// <param name="outStream">Output stream for decoding properties.</param>
        /// <remarks>
        /// Return errors: 
        /// paOutOfMemory
        /// If the output coded stream does not support this mode.
        /// </remarks>
        void WriteCoderProperties(Stream outStream);
    }

    #endregion
}
