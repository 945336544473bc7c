/// <summary>
/// Pairs a name with initial and final AParameter values, all starting null.
/// </summary>
public class ParameterElement
{
    public ParameterElement()
    {
    }

    public string name;
    public AParameter initial;
    public AParameter final;
};
