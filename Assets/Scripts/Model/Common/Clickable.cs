/*
 * An invisible UI Graphic: OnFillVBO adds no vertices, so nothing is drawn.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Clickable : Graphic {
    protected override void OnFillVBO(System.Collections.Generic.List<UIVertex> vbo)
    {
        
    }
}
