namespace LanveLio
{
    /// <summary>
    /// Debug shape of a collision object. Only declared as the type of
    /// NorroFenCollisionObject.collCyl, which nothing sets, so it holds nothing.
    /// </summary>
    public class SvCylinderPrimitive
    {
    }
}
