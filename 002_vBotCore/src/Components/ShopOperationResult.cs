namespace vBot.Core.Components;

/// <summary>
/// Classification of a shop operation (open/buy/sell/close).
/// </summary>
public enum ShopOperationOutcome
{
    /// <summary>
    /// Zero value, so default(ShopOperationResult) reads as NotSupported with error code 0.
    /// </summary>
    NotSupported = 0,
    OkServer     = 1,
    OkFallback   = 2,
    ErrorServer  = 3,
    /// <summary>The server refused for lack of gold.</summary>
    LowCoins     = 4,
}

/// <summary>Result of a shop operation.</summary>
public readonly struct ShopOperationResult
{
    public ShopOperationOutcome Outcome { get; }
    public ushort ErrorCode { get; }
    /// <summary>
    /// The fallback path counts as success too; ErrorServer and NotSupported do not.
    /// </summary>
    public bool Succeeded => Outcome == ShopOperationOutcome.OkServer
                          || Outcome == ShopOperationOutcome.OkFallback;

    public bool Success => Succeeded;

    /// <summary>The character's gold when a request was refused for lack of it (LowCoins); else 0.</summary>
    public ulong Amount { get; }

    public ShopOperationResult(ShopOperationOutcome outcome, ushort errorCode = 0, ulong amount = 0)
    {
        Outcome = outcome;
        ErrorCode = errorCode;
        Amount = amount;
    }
}
