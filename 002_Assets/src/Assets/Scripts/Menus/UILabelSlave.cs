/*
 * A label whose color is multiplied by a parent color source, redrawn whenever that combined color
 * changes.
 */
using UnityEngine;

public class UILabelSlave : UILabel
{
    [System.NonSerialized]
    public BaseSlaveColor parentColor = null;
    Color prevCombinedColor;
    public override Color color { get { return parentColor ? parentColor.combinedColor * base.color : base.color; } }


    public override void Update () {
        base.Update();
        if(parentColor) {
            var color = this.color;
            // For example, a half-alpha white parent times red gives half-transparent red; any
            // change marks the label for redraw.
            if(prevCombinedColor != color) {
                prevCombinedColor = color;
                MarkAsChanged();
            }
        }
    }
}
