using System;

/// <summary>
/// The value of a slider-type parameter, read from AParameter.Content when it is not a dropdown.
/// </summary>
[Serializable]
public class SliderInfo
{
    /// <summary>
    /// The slider's value, shown and charted as the parameter's value.
    /// </summary>
    public float DefaultValue;
}
