/*
 * Defines an exception type per failure source. In the code shown, ProxyManager, SsmlHelper and
 * TextToSpeechService wrap each underlying error in their own type and keep the original as
 * InnerException. Most types offer the standard message, message-plus-inner and serialization
 * constructors.
 */
namespace TTSElevenlabs.Exceptions;

using System;
using System.Runtime.Serialization;

[Serializable]
public class ApiKeyException : Exception
{
    public ApiKeyException()
    {
    }

    public ApiKeyException(string message) : base(message)
    {
    }

    public ApiKeyException(string message, Exception innerException) : base(message, innerException)
    {
    }

    protected ApiKeyException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        if (info == null) throw new ArgumentNullException(nameof(info));
    }
}

/// <summary>
/// Has no parameterless constructor and no [Serializable] attribute, so it is always created with a
/// message.
/// </summary>
public class AuthenticationException : Exception
{
    public AuthenticationException(string message) : base(message)
    {
    }

    public AuthenticationException(string message, Exception innerException): base(message, innerException) {}
}

[Serializable]
public class ConfigException : Exception
{
    public ConfigException()
    {
    }

    public ConfigException(string message) : base(message)
    {
    }

    public ConfigException(string message, Exception innerException) : base(message, innerException)
    {
    }

    protected ConfigException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        if (info == null) throw new ArgumentNullException(nameof(info));
    }
}

[Serializable]
public class ElevenLabsException : Exception
{
    public ElevenLabsException()
    {
    }

    public ElevenLabsException(string message) : base(message)
    {
    }

    public ElevenLabsException(string message, Exception innerException) : base(message, innerException)
    {
    }

    protected ElevenLabsException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        if (info == null) throw new ArgumentNullException(nameof(info));
    }
}

/// <summary>
/// Offers the same constructor set as ApiKeyException.
/// </summary>
[Serializable]
public class MacAddressException : Exception
{
    public MacAddressException()
    {
    }

    public MacAddressException(string message) : base(message)
    {
    }

    public MacAddressException(string message, Exception innerException) : base(message, innerException)
    {
    }

    protected MacAddressException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        if (info == null) throw new ArgumentNullException(nameof(info));
    }
}

/// <summary>
/// Every ProxyException needs a message. The second constructor adds an inner exception, which
/// ProxyManager uses to chain wrapped errors.
/// </summary>
public class ProxyException : Exception
{
    public ProxyException(string message) : base(message)
    {
    }

    public ProxyException(string message, Exception innerException) : base(message, innerException)
    {
    }
}

/// <summary>
/// SsmlHelper throws this for every failure, including its own argument checks, which its catch
/// blocks wrap once more.
/// </summary>
[Serializable]
public class SsmlException : Exception
{
    public SsmlException()
    {
    }

    public SsmlException(string message) : base(message)
    {
    }

    public SsmlException(string message, Exception innerException) : base(message, innerException)
    {
    }

    protected SsmlException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        if (info == null) throw new ArgumentNullException(nameof(info));
    }
}

/// <summary>
/// Requires a message. ConvertTextToSpeechAsync rethrows this type unchanged and wraps any other
/// exception in a new instance.
/// </summary>
public class TextToSpeechException : Exception
{
    public TextToSpeechException(string message) : base(message)
    {
    }

    public TextToSpeechException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
