/*
 * Holds a polygon mesh as shared vertex positions plus faces given as index lists into them.
 */
using System.Collections.Generic;
using UnityEngine;

public class ComplexPolygonMesh
{
    public List<Vector3> vertices = new List<Vector3>();
    public List<List<short>> faces = new List<List<short>>();
}
