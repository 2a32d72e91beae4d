// Stand-in for the inspector "Separator" attribute package: draws a titled line in the editor, so here it only holds the title.
using UnityEngine;

public class SeparatorAttribute : PropertyAttribute
{
    public readonly string Title;

    public SeparatorAttribute(string title)
    {
        Title = title;
    }
}
