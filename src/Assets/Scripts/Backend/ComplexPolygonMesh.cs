/*
 * Parses OBJ-style text line by line, appending vertex positions and faces with any number of
 * corner indices to the existing lists, then mirrors every stored vertex across the XY plane by
 * negating z.
 */
using System.Collections.Generic;
using UnityEngine;

public class ComplexPolygonMesh
{
    public List<Vector3> vertices = new List<Vector3>();
    public List<List<short>> faces = new List<List<short>>();

    public void loadFromObjString(string objString)
    {
        var split = objString.Split(separator: '\n');
        foreach (var line in split)
        {
            if (line.StartsWith('v'))
            {
                var fields = line.Split(' ');
                vertices.Add(new Vector3(float.Parse(fields[1]),float.Parse(fields[2]), float.Parse(fields[3])));
            }
            else if (line.StartsWith('f'))
            {
                var face = new List<short>();
                faces.Add(face);
                var fields = line.Split(' ');
                for (int i = 1; i < fields.Length; i++)
                {
                    // OBJ indices start at 1, so "f 1 2 3" is stored as 0, 1, 2; the short cast
                    // limits usable indices to 32767.
                    face.Add((short)(int.Parse(fields[i])-1));
                }
            }
        }

        for (int i = 0; i < this.vertices.Count; i++)
        {
            var vertex = vertices[i];
            vertex.z = -vertex.z;
            this.vertices[i] = vertex;
        }
    }
}
