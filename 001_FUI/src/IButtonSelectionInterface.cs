using UnityEngine;

/// <summary>
/// A widget the button selection node can move the selection onto (gamepad/keyboard navigation).
/// </summary>
public interface IButtonSelectionInterface
{
    void SetSelected(bool selected);
    void SetColor(Color color);
    FNode GetParent();
    FNode GetNode();
    Vector3 GetPosition();
    void ShowInteractButton();
    void HideInteractButton();
}
