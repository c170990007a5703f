/*
 * Shows which sides of a grid cell take input or give output, on an object whose first child holds
 * four side objects. Awake finds those sides and the shared ArrowsBuffer, and SetIndicators
 * supplies the cell's connections. Whichever of the two runs second does the drawing. If
 * SetIndicators comes after Awake, pooled arrows are attached to the sides; if it comes before,
 * Awake instead rotates and shows the side objects themselves.
 */
using UnityEngine;

public class SelectionCell : MonoBehaviour
{
    public GameObject top;
    public GameObject bottom;
    public GameObject left;
    public GameObject right;

    
    /// <summary>
    /// Together with isSetIndicators, records which of Awake and SetIndicators has run, so the
    /// second one draws.
    /// </summary>
    private bool isStarted = false;
    private bool isSetIndicators = false;
    private CellInputOutput cellInputOutput;

    ArrowsBuffer arrowsBuffer;

    public void Awake()
    {
        // Sides are found under the first child only, by lower-cased name prefix, so "Bottom"
        // matches "bot". If several children share a prefix the last one wins, and a side with no
        // match keeps its inspector value.
        GameObject g = gameObject.transform.GetChild(0).gameObject;
        int childrenCount = g.transform.childCount;
        for(int i = 0; i < childrenCount; i++)
        {
            string name = g.transform.GetChild(i).name.ToLower();
            if(name.StartsWith("top"))
            {
                top = g.transform.GetChild(i).gameObject;
            }
            else if(name.StartsWith("bot"))
            {
                bottom = g.transform.GetChild(i).gameObject;
                
            }
            else if(name.StartsWith("left"))
            {
                left = g.transform.GetChild(i).gameObject;                
            }
            else if(name.StartsWith("right"))
            {
                right = g.transform.GetChild(i).gameObject;
            }
        }
        arrowsBuffer = ArrowsBuffer.Instance;
        isStarted = true;
        if(isSetIndicators)
            SetDirections();
    }

    public void SetIndicators(CellInputOutput _cellInputOutput)
    {
        cellInputOutput = _cellInputOutput;
        isSetIndicators = true;
        if(isStarted)
            SetArrows();
    }

    /// <summary>
    /// The arrow is parented to the side, given the side's exact world position and rotation, and
    /// then started with the given direction.
    /// </summary>
    private void SetArrow(GameObject _parent, DirectionalArrow.ArrowMovingDirection _dir)
    {
        DirectionalArrow directionalArrow = arrowsBuffer.getArrow();
        directionalArrow.transform.parent = _parent.transform;
        directionalArrow.transform.position = _parent.transform.position;
        directionalArrow.transform.rotation = _parent.transform.rotation;
        directionalArrow.GetStarted(_dir);
    }

    private void SetArrows()
    {
        // A side marked output gets an arrow moving In, and a side marked input gets one moving
        // Out. Sides with any other type get none.
        if(cellInputOutput.top == ConnectionType.output)
        {
            SetArrow(top, DirectionalArrow.ArrowMovingDirection.In);
        }
        else if(cellInputOutput.top == ConnectionType.input)
        {
            SetArrow(top, DirectionalArrow.ArrowMovingDirection.Out);
        }
            
        
        if(cellInputOutput.right == ConnectionType.output)
        {
            SetArrow(right, DirectionalArrow.ArrowMovingDirection.In);
        }
        else if(cellInputOutput.right == ConnectionType.input)
        {
            SetArrow(right, DirectionalArrow.ArrowMovingDirection.Out);
        }

        if(cellInputOutput.bottom == ConnectionType.output)
        {
            SetArrow(bottom, DirectionalArrow.ArrowMovingDirection.In);
        }
        else if(cellInputOutput.bottom == ConnectionType.input)
        {
            SetArrow(bottom, DirectionalArrow.ArrowMovingDirection.Out);
        }
        if(cellInputOutput.left == ConnectionType.output)
        {
            SetArrow(left, DirectionalArrow.ArrowMovingDirection.In);
        }
        else if(cellInputOutput.left == ConnectionType.input)
        {
            SetArrow(left, DirectionalArrow.ArrowMovingDirection.Out);
        }
    }

    private void SetDirections()
    {
        if(cellInputOutput.top == ConnectionType.output)
        {
            // Each side's input rotation is its output rotation turned by 180 degrees; for example
            // top is 270 for output and 90 for input. Sides with no input or output are neither
            // rotated nor hidden, so they keep whatever active state they had.
            top.transform.localRotation = Quaternion.Euler(new Vector3(0f, 270f, 0f));
            top.SetActive(true);
        }
        else if(cellInputOutput.top == ConnectionType.input)
        {
            top.transform.localRotation = Quaternion.Euler(new Vector3(0f, 90f, 0f));
            top.SetActive(true);
        }
            
        
        if(cellInputOutput.right == ConnectionType.output)
        {
            right.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
            right.SetActive(true);
        }
        else if(cellInputOutput.right == ConnectionType.input)
        {
            right.transform.localRotation = Quaternion.Euler(new Vector3(0f, 180f, 0f));
            right.SetActive(true);
        }

        if(cellInputOutput.bottom == ConnectionType.output)
        {
            bottom.transform.localRotation = Quaternion.Euler(new Vector3(0f, 90f, 0f));
            bottom.SetActive(true);
        }
        else if(cellInputOutput.bottom == ConnectionType.input)
        {
            bottom.transform.localRotation = Quaternion.Euler(new Vector3(0f, 270f, 0f));
            bottom.SetActive(true);
        }
        if(cellInputOutput.left == ConnectionType.output)
        {
            left.transform.localRotation = Quaternion.Euler(new Vector3(0f, 180f, 0f));
            left.SetActive(true);
        }
        else if(cellInputOutput.left == ConnectionType.input)
        {            
            left.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
            left.SetActive(true);
        }
    }
}
