namespace quavoza.top0CameraTool.Models.Camera
{
    /// <summary>
    /// Properties of a quavoza camera (.HI and FT models)
    /// </summary>
    public class CameraTOPProperty
    {
    }
}
