/*
 * Prints a C-style layout dump of four types to the Unity log so their marshalled field offsets
 * and padding can be inspected. For each type it reflects over the instance fields, gets each
 * field's offset from Marshal.OffsetOf and its size from sizeOf, and stores the gap between one
 * field's end and the next field's start as padding on the earlier field. The field texts are then
 * padded to a common width. Each field line gets an "offset + size = end" comment, followed by a
 * pad array wherever a gap exists, plus trailing padding after the last field.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using System.Reflection;
using System.Runtime.InteropServices;
using System;

public static class InspectPaddingMain
{
  public static void inspectPaddingMain()
  {
    var types = new[] { typeof(Prop), typeof(PlatformExtraData), typeof(Node), typeof(ConnectionPoint) };
    var pretty = new StringBuilder();
    foreach (var type in types)
    {
      pretty.AppendLine("struct " + type.Name + " // " + sizeOf(type).ToString());
      pretty.AppendLine("{");
      var fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
      var fieldList = new List<Line>();
      for (var i = 0; i < fields.Length; ++i)
      {
        var fieldName = "  " + fields[i].FieldType.Name + " " + fields[i].Name + ";";
        var line = new Line { text = fieldName, field = fields[i] };
        if (i > 0)
        {
          var offset = (int)Marshal.OffsetOf(type, fields[i].Name);
          var sizePrev = (int)Marshal.OffsetOf(type, fields[i - 1].Name) + sizeOf(fields[i - 1].FieldType);
          // The gap before this field is stored on the previous line, so its pad array prints
          // right after that field. For example, a previous field at offset 0 with size 1 and this
          // field at offset 4 gives padding 3.
          fieldList[i - 1].padding = offset - sizePrev;
          SUtil.ReleaseAssert(line.padding >= 0);
        }
        fieldList.Add(line);
      }
      var fieldNameWidth = fieldList.Max(l => l.text.Length);
      // Each field text is padded to one column past the longest so the offset comments line up.
      for (var i = 0; i < fields.Length; ++i)
        fieldList[i].text += new string(' ', fieldNameWidth + 1 - fieldList[i].text.Length);
      for (var i = 0; i < fieldList.Count; ++i)
      {
        var offset = (int)Marshal.OffsetOf(type, fieldList[i].field.Name);
        var size = sizeOf(fieldList[i].field.FieldType);
        var end = offset + size;
        pretty.AppendLine(fieldList[i].text + string.Format("// {0,3} + {1,3} = {2,3}", offset, size, end));
        if (fieldList[i].padding > 0)
          pretty.AppendLine("  byte pad[" + fieldList[i].padding.ToString() + "];");
      }
      // Trailing padding is the struct size minus the end of the last field. For example, size 16
      // with the last field at offset 8 and size 4 gives 4.
      var padLast = sizeOf(type) - ((int)Marshal.OffsetOf(type, fields[fields.Length - 1].Name) + sizeOf(fields[fields.Length - 1].FieldType));
      if (padLast > 0)
        pretty.AppendLine("  byte pad[" + padLast.ToString() + "];");
      pretty.AppendLine("}\n\n");
    }
    Debug.Log(pretty.ToString());
  }

  private class Line
  {
    public string text;
    public FieldInfo field;
    public int padding;
  }

  /// <summary>
  /// Enums are sized by their underlying integer type rather than passed to Marshal.SizeOf
  /// directly.
  /// </summary>
  static int sizeOf(Type type)
  {
    if (type.IsEnum)
      return sizeOf(Enum.GetUnderlyingType(type));
    return Marshal.SizeOf(type);
  }
}
