/*
 * Defines a title record and a style selector giving FaraSelectie to every item except
 * EditorLayer.
 */
using System.Windows;
using System.Windows.Controls;


namespace VelviLin.Content;

public sealed record TitluLayere(string Text);

public sealed class SelectorRandLayer : StyleSelector
{
    public Style FaraSelectie { get; set; } = null!;
    public override Style SelectStyle(object item, DependencyObject container)
    {
        // EditorLayer items get null, meaning the selector assigns them no style.
        return !(item is VelviLin.Core.DxfEditor.EditorLayer) ? FaraSelectie : null!;
    }
}
