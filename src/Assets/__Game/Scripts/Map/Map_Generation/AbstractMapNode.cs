using UnityEngine;

// What a node of the generated map holds: its name and the icon it shows
public abstract class AbstractMapNode
{
    public string name;
    public Sprite icon;
}
