namespace Averrunes.Engine;

/// <summary>
/// Outcome of a submitted action: accepted, or rejected with an error key.
/// </summary>
public sealed class SubmitResult
{
    /// <summary>
    /// Private so results come only from Rejected or the shared Ok instance, keeping Accepted and
    /// ErrorKey consistent.
    /// </summary>
    private SubmitResult(bool accepted, string errorKey)
    {
        Accepted = accepted;
        ErrorKey = errorKey;
    }

    public bool Accepted { get; }

    /// <summary>Error key on rejection; null on acceptance.</summary>
    public string ErrorKey { get; }

    /// <summary>
    /// Does not check errorKey, so a null or empty key still yields a rejection.
    /// </summary>
    public static SubmitResult Rejected(string errorKey)
    {
        return new SubmitResult(accepted: false, errorKey: errorKey);
    }

    /// <summary>Shared accepted outcome.</summary>
    public static readonly SubmitResult Ok = new(accepted: true, errorKey: null);
}
