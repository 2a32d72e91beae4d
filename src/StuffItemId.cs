using System;

/// <summary>
/// A store item id set in the inspector.
/// </summary>
[Serializable]
public class StuffItemId
{
    public int Id;
}
