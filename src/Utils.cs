/*
 * Static helpers for a grid-based scene. They build world-space TextMesh labels and rows of grid
 * coordinate numbers, measure combined renderer bounds and draw boxes as timed debug lines, and
 * convert between world positions and grid cells. They also XOR text with a repeating key and dump
 * a list's public properties to a CSV file. The grid number builders call CreateWorldText for
 * every label, and DebugDrawPoint and DebugDrawBounds build on DebugDrawTri.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

public static class Utils {
    /// <summary>
    /// Without a name, the object is called Text: plus at most the first seven characters. Without
    /// a rotation it gets Euler(90,0,0), which lays the text flat in the XZ plane.
    /// </summary>
    public static TextMesh CreateWorldText(string _text, Transform _parent = null, string _name = null,
        Vector3 _localPosition = default(Vector3),
        Vector3? _rotation = null, int _fontSize = 25,
        Color? _color = null, TextAnchor _textAnchor = TextAnchor.UpperLeft,
        TextAlignment _textAlignment = TextAlignment.Left, int _sortingOrder = 500) {
        if (_color == null) _color = Color.white;
        string _gameObjName = "Text: " + _text.Substring(0, Mathf.Min(_text.Length, 7));
        if (_name != null) _gameObjName = _name;
        Quaternion _rot = Quaternion.Euler(90f, 0, 0);
        if (_rotation != null) _rot = Quaternion.Euler(_rotation.Value);
        GameObject gameObject = new GameObject(_gameObjName, typeof(TextMesh));
        Transform transform = gameObject.transform;
        // With worldPositionStays false, the following localPosition is relative to the parent,
        // and a null parent leaves the object at scene root. The rotation, by contrast, is set in
        // world space.
        transform.SetParent(_parent, false);
        transform.localPosition = _localPosition;
        transform.rotation = _rot;
        TextMesh textMesh = gameObject.GetComponent<TextMesh>();
        textMesh.anchor = _textAnchor;
        textMesh.alignment = _textAlignment;
        textMesh.text = _text;
        textMesh.fontSize = _fontSize;
        textMesh.color = (Color) _color;
        textMesh.fontStyle = FontStyle.Bold;
        textMesh.GetComponent<MeshRenderer>().sortingOrder = _sortingOrder;
        return textMesh;
    }

    /// <summary>
    /// Builds one row per z index and one column per x index, each advancing by step: with minGridZ
    /// 0, maxGridZ 10 and step 3, rows sit at z 0, 3, 6 and 9. Rows go under Horizontal and columns
    /// under Vertical, both under the returned GridNumbers root.
    /// </summary>
    public static GameObject DrawGridNumbers(int minGridX, int maxGridX, int minGridZ, int maxGridZ,
        float worldCellSize, int step = 3) {
        GameObject Horizontal = new GameObject("Horizontal");
        Vector3 center = Vector3.zero;

        for (int j = minGridZ; j <= maxGridZ; j += step) {
            center.z = j * worldCellSize;
            GameObject HorizontalNumb =
                CreateGridNumbersLine(minGridX, maxGridX, 3, worldCellSize, false, center, Color.black, "x");
            HorizontalNumb.gameObject.name = string.Format("{0}", j);
            HorizontalNumb.transform.SetParent(Horizontal.transform);
        }

        GameObject Vertical = new GameObject("Vertical");
        center = Vector3.zero;
        for (int i = minGridX; i <= maxGridX; i += step) {
            center.x = i * worldCellSize;
            GameObject VerticalNumb =
                CreateGridNumbersLine(minGridZ, maxGridZ, 3, worldCellSize, true, center, Color.blue, "z");
            VerticalNumb.gameObject.name = string.Format("Vertical-{0}", i);
            VerticalNumb.transform.SetParent(Vertical.transform);
        }

        GameObject gridObj = new GameObject("GridNumbers");
        Horizontal.transform.SetParent(gridObj.transform);
        Vertical.transform.SetParent(gridObj.transform);
        return gridObj;
    }

    /// <summary>
    /// Places one label per index from _startNum to _endNum inclusive, along local x, or along
    /// local z when _verticalDir is true, inside a new object at _center. Every _step-th index,
    /// starting at _startNum, shows its number, and the rest show _fillInBetween two points
    /// smaller, or nothing if it is null. With 0 to 5 and step 3, indices 0 and 3 get numbers. A
    /// _step of zero makes the modulo throw DivideByZeroException.
    /// </summary>
    public static GameObject CreateGridNumbersLine(int _startNum, int _endNum, int _step,
        float _worldGridCellSize,
        bool _verticalDir = false, Vector3 _center = default(Vector3),
        Color? _color = null, string _fillInBetween = null,
        int _fontSize = 20, int _sortingOrder = 500) {
        if (_color == null) _color = Color.blue;

        string verticalText = _verticalDir ? $"vertical({_center.x / _worldGridCellSize})" :
            $"horizontal({_center.z / _worldGridCellSize})";
        string objName = "GridNumbs-" + verticalText + $": {_startNum} to {_endNum}";

        TextAnchor anchor = _verticalDir ? TextAnchor.MiddleLeft : TextAnchor.LowerCenter;
        TextAlignment alignment = _verticalDir ? TextAlignment.Left : TextAlignment.Center;
        GameObject lineObject = new GameObject(objName);
        lineObject.transform.position = _center;
        Transform parent = lineObject.transform;

        int nums = 0;
        for (int i = _startNum; i <= _endNum; i++) {
            if (nums == 0) {
                // Adding 0.5 centres the label in its cell: with cell size 2, index 3 sits at
                // local offset 7.
                float padding = (i + 0.5f) * _worldGridCellSize;

                Vector3 startPoint = new Vector3(_verticalDir ? 0f : padding, 0f, _verticalDir ? padding : 0f);
                Utils.CreateWorldText(i.ToString(), parent, $"{(_verticalDir ? "y" : "x")}:{i}", startPoint,
                        new Vector3(90f, 0f, 0f), _fontSize,
                        _color, anchor,
                        alignment, _sortingOrder)
                    .transform.SetParent(parent);
            } else if (_fillInBetween != null) {
                float padding = (i + 0.5f) * _worldGridCellSize;

                Vector3 startPoint = new Vector3(_verticalDir ? 0f : padding, 0f, _verticalDir ? padding : 0f);
                Utils.CreateWorldText(_fillInBetween, parent, $"{(_verticalDir ? "y" : "x")}:{i}", startPoint,
                        new Vector3(90f, 0f, 0f), _fontSize - 2, _color,
                        anchor, alignment,
                        _sortingOrder)
                    .transform.SetParent(parent);
            }

            // Wraps to zero every _step indices, which marks the next index to be numbered.
            nums = (nums + 1) % _step;
        }

        return lineObject;
    }

    /// <summary>
    /// Checks direct children only and lowercases both names, so the prefix match ignores case.
    /// Returns an empty array when nothing matches.
    /// </summary>
    public static GameObject[] GetGameObjectChildren(GameObject gameObj, string nameStartsWith) {
        int childCount = gameObj.transform.childCount;
        nameStartsWith = nameStartsWith.ToLower();
        var goList = new List<GameObject>();
        for (int i = 0; i < childCount; i++) {
            if (gameObj.transform.GetChild(i).name.ToLower().StartsWith(nameStartsWith.ToLower()))
                goList.Add(gameObj.transform.GetChild(i).gameObject);
        }

        return goList.ToArray();
    }

    /// <summary>
    /// A renderer on the object itself is returned outright. Otherwise the bounds start as a
    /// zero-size box at the object's position, so that point is always included, and grow to cover
    /// each child's renderer or, for children without one, their recursive bounds. Children tagged
    /// VisualAid are skipped with everything below them.
    /// </summary>
    public static Bounds getBounds(GameObject gameObj) {
        Renderer renderer = gameObj.GetComponent<Renderer>();
        if (renderer != null)
            return renderer.bounds;
        Bounds bounds = new Bounds(gameObj.transform.position, Vector3.zero);
        foreach (Transform child in gameObj.transform) {
            if (child.gameObject.CompareTag("VisualAid")) continue;
            Renderer rend = child.GetComponent<Renderer>();
            if (rend)
                bounds.Encapsulate(rend.bounds);
            else
                bounds.Encapsulate(getBounds(child.gameObject));
        }

        return bounds;
    }

    /// <summary>
    /// These four corners share no edge with one another, so their three edges each, with negated
    /// lengths where needed, draw all twelve box edges exactly once.
    /// </summary>
    public static void DebugDrawBounds(Bounds bounds, Color? color = null, float showDebugLineTime = 60f) {
        Color boundColor = color == null ? Color.white : color.Value;
        Vector3 pivot = bounds.min;
        float x = bounds.size.x;
        float y = bounds.size.y;
        float z = bounds.size.z;

        DebugDrawTri(pivot, x, y, z, boundColor, showDebugLineTime);
        DebugDrawTri(pivot + new Vector3(0f, y, z), x, -y, -z, boundColor, showDebugLineTime);
        DebugDrawTri(pivot + new Vector3(x, 0f, z), -x, y, -z, boundColor, showDebugLineTime);
        DebugDrawTri(pivot + new Vector3(x, y, 0f), -x, -y, z, boundColor, showDebugLineTime);
    }

    public static void DebugDrawPoint(Vector3 position, float boxSize, Color? color = null,
        float showDebugLineTime = 60f) {
        Bounds bounds = new Bounds(position, new Vector3(boxSize, boxSize, boxSize));
        Utils.DebugDrawBounds(bounds, color, showDebugLineTime);
    }

    /// <summary>
    /// Zeroes the direction's y and moves the point to the box's centre height, so only horizontal
    /// offset counts. Outside the box, the gap to the nearest surface point is scaled by its cosine
    /// with the direction. For a box at the origin of size (2,2,2) and point (3,0,0), direction
    /// (1,0,0) gives 2. Direction (-1,0,0) gives -2, less the projected size 2, making -4.
    /// </summary>
    public static float BoundToPointDistance(Bounds a, Vector3 point, Vector3 direction) {
        direction.y = 0f;
        point.y = a.center.y;
        Vector3 closestPoint = a.ClosestPoint(point);
        if (closestPoint != point) {
            float returnDist = Vector3.Distance(point, closestPoint) *
                               Vector3.Dot(direction.normalized, (point - closestPoint).normalized);
            if (returnDist < 0) {
                returnDist -= Mathf.Abs(Vector3.Dot(a.size, direction));
            }

            return returnDist;
        }

        // Inside or on the box, ClosestPoint returns the point itself, so a probe is pushed from
        // the centre along the point's offset, or along direction at the centre, and clamped back
        // onto the surface. For the centre of a (2,2,2) box with direction (1,0,0), the surface
        // point is (1,0,0), giving 0 + 1 - 2 = -1.
        Vector3 dirFromCenter = point - a.center;
        Vector3 farPointDir = dirFromCenter == Vector3.zero ? direction.normalized : dirFromCenter.normalized;
        float farPointDirSqrDist = a.size.sqrMagnitude;
        Vector3 farPointOnBox = a.ClosestPoint(a.center + farPointDir * farPointDirSqrDist);
        return dirFromCenter.magnitude * Vector3.Dot(direction.normalized, farPointDir) +
               Vector3.Distance(a.center, farPointOnBox) - a.size.x;
    }

    public static void DebugDrawTri(Vector3 pivot, float x, float y,
        float z, Color lineColor, float showDebugLineTime = 60f) {
        Vector3 right = new Vector3(x, 0f, 0f);
        Vector3 up = new Vector3(0, y, 0f);
        Vector3 forward = new Vector3(0, 0f, z);
        Debug.DrawLine(pivot, pivot + right, lineColor, showDebugLineTime);
        Debug.DrawLine(pivot, pivot + up, lineColor, showDebugLineTime);
        Debug.DrawLine(pivot, pivot + forward, lineColor, showDebugLineTime);
    }

    /// <summary>
    /// XORs each character with the key character at its index modulo the key length, so applying
    /// the same key twice restores the input. A null or empty key returns the input unchanged.
    /// </summary>
    public static String EncryptDecrypt(String dataToEncrypt, String encryptionCodeWord) {
        if (encryptionCodeWord == null || encryptionCodeWord.Length == 0)
            return dataToEncrypt;
        string returned = "";
        for (int i = 0; i < dataToEncrypt.Length; i++)
            returned += (char) (dataToEncrypt[i] ^ encryptionCodeWord[i % encryptionCodeWord.Length]);
        return returned;
    }

    /// <summary>
    /// Mathf.RoundToInt sends halves to the even neighbour: with cellSize 2, world x 5 gives 2.5
    /// and cell 2, while 7 gives 3.5 and cell 4.
    /// </summary>
    public static Vector3Int WorldToGridCell(Vector3 worldPosition, float cellSize) {
        Vector3 gridPos = worldPosition / cellSize;
        return new Vector3Int(Mathf.RoundToInt(gridPos.x), Mathf.RoundToInt(gridPos.y), Mathf.RoundToInt(gridPos.z));
    }

    public static Vector3 GridCellToWorld(Vector3Int gridCell, float cellSize) {
        // Scales cell indices by cellSize, so cell (2,0,4) with size 2 becomes (4,0,8).
        return (Vector3) gridCell * cellSize;
    }

    /// <summary>
    /// Replaces any existing fileName.csv in the persistent data folder. The header holds T's
    /// public property names, followed by one comma-joined row per element in the same property
    /// order, and values that come out null are written as a dash.
    /// </summary>
    public static void WriteListToCSV<T>(List<T> list, string fileName) {
        StreamWriter writer =
            new StreamWriter(String.Concat(Application.persistentDataPath, "/", fileName,
                ".csv"));
        PropertyInfo[] properties = typeof(T).GetProperties();
        List<string> headers = new List<string>();

        foreach (var propertyInfo in properties) {
            headers.Add(propertyInfo.Name);
        }

        var headerLine = string.Join(",", headers.ToArray());

        try {
            writer.WriteLine(headerLine);
            for (int i = 0; i < list.Count; i++) {
                List<string> recordValues = new List<string>();
                foreach (var propertyInfo in properties) {
                    object value = propertyInfo.GetValue(list[i], null);
                    string valueText;
                    if (propertyInfo.PropertyType == typeof(string))
                        valueText = value as string;
                    else
                        valueText = value?.ToString();

                    if (valueText != null) recordValues.Add(valueText);
                    else recordValues.Add("-");
                }

                var valuesLine = string.Join(",", recordValues.ToArray());
                writer.WriteLine(valuesLine);
            }
        } catch (Exception e) {
            writer.Flush();
            writer.Close();
            Debug.LogException(e);
            throw;
        }

        writer.Flush();
        writer.Close();
    }
}
