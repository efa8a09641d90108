namespace RingLight.Licensing;

/// <summary>What came of a key sent to the shop: whether it took, and the message for the window to show.</summary>
public sealed record ActivationResult(bool Ok, string Message);
