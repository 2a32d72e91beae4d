namespace WeaponModule
{
    /// <summary>
    /// Kinds of surface a hit can land on; no kind is named in the module.
    /// </summary>
    public enum HitSurfaceList
    {
    }
}
