/*
 * Toggle button that also carries a reference to a description text mesh.
 */
using UnityEngine;

[AddComponentMenu("2D Toolkit/UI/tk2dUIToggleControl")]
public class tk2dUIToggleControl : tk2dUIToggleButton
{
    public tk2dTextMesh descriptionTextMesh;
}
