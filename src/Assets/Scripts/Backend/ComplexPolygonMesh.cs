using System.Collections.Generic;
using UnityEngine;

public class ComplexPolygonMesh
{
    public List<Vector3> vertices = new List<Vector3>();
    public List<List<short>> faces = new List<List<short>>();

    public void loadFromObjString(string objString)
    {
        var split = objString.Split(separator: '\n');
        foreach (var s in split)
        {
            if (s.StartsWith('v'))
            {
                var v = s.Split(' ');
                vertices.Add(new Vector3(float.Parse(v[1]),float.Parse(v[2]), float.Parse(v[3])));
            }
            else if (s.StartsWith('f'))
            {
                var l = new List<short>();
                faces.Add(l);
                var v = s.Split(' ');
                for (int i = 1; i < v.Length; i++)
                {
                    l.Add((short)(int.Parse(v[i])-1));
                }
            }
        }

        for (int i = 0; i < this.vertices.Count; i++)
        {
            var v = vertices[i];
            v.z = -v.z;
            this.vertices[i] = v;
        }
    }
}
