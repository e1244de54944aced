/*
 * Lets the player drag a level object along one local axis, or spin RotateObject about one axis by
 * pointer position, and tells GameManager when the interaction starts and ends. StartMove records
 * the pointer and, for rotation, the starting screen angle and Euler angles. MoveObject is then
 * fed later pointer positions. StopMove begins settling, which Update finishes by snapping
 * rotation to the nearest SnapToAngles step before Settle reports the stop. The first nonzero
 * component of AllowMove picks the drag axis, and the first positive one picks the rotation axis.
 */
using UnityEngine;

//draggable elevators, not physical moving parts (might add in in future)
public class MovableLevelObject : MonoBehaviour
{
    public enum MovableType
    {
        Dragable,
        Rotatable,
    };

    public float MoveMapping = 0.08f;
    public float SettlingSpeed = 20f;   //speed it moves back to regular angles
    public float SnapToAngles = 90f;

    //dragable
    public bool IsMoving = false;
    public bool IsSettling = false;
    public MovableType MoveType = MovableType.Dragable;
    public Vector3 AllowMove;

    //rotateable
    public Transform RotateObject;
    public float StartAngle;
    public float StartRotation;
    public Vector3 StartEuler;
    private Vector3 OriginalPos, MaxPos, LastPosition;

    /// <summary>
    /// True from StartMove until Settle runs, covering both the drag and the snap-back that follows
    /// it.
    /// </summary>
    public bool Moving()
    {
        if (IsMoving || IsSettling)
            return true;

        return false;
    }

    public void StartMove(Vector3 position)
    {
        LastPosition = position;
        IsMoving = true;
        IsSettling = false;
        GameManager.instance.SetCurrentInteractingObject(this.gameObject);

        if (MoveType == MovableType.Rotatable)
        {
            Vector3 v3 = position;
            Vector3 wantedPos = Camera.main.WorldToScreenPoint(RotateObject.transform.position);
            v3.x = position.x - wantedPos.x;
            v3.y = position.y - wantedPos.y;
            // This is the pointer's angle around the object's projected screen centre, with x
            // negated. RotateWithPosition subtracts it, so rotation is measured relative to where
            // the press began.
            StartAngle = Mathf.Atan2(v3.y, -v3.x) * Mathf.Rad2Deg;

            //get the current rotation of the object in the direction were going to move it
            if (AllowMove.x > 0)
                StartRotation = RotateObject.localRotation.eulerAngles.x;
            else if (AllowMove.y > 0)
                StartRotation = RotateObject.localRotation.eulerAngles.y;
            else if (AllowMove.z > 0)
                StartRotation = RotateObject.localRotation.eulerAngles.z;

            // StartEuler is captured before RotateWithPosition runs, so that call with the same
            // position yields an offset of 0 and the object does not jump when pressed.
            StartEuler = RotateObject.localRotation.eulerAngles;

            RotateWithPosition(position);
        }

    }

    public void MoveObject(Vector3 position)
    {
        if (MoveType == MovableType.Dragable)
        {
            if (IsMoving)
            {
                // The screen delta times MoveMapping becomes a step along the allowed axis; with
                // 0.08, a 50-pixel drag moves 4 units. Horizontal pointer motion drives the x and
                // z axes, and vertical motion drives y.
                Vector3 delta = position - LastPosition;
                bool move = false;
                //dragable movements
                if (AllowMove.x != 0)
                {
                    delta = new Vector3(delta.x * MoveMapping, 0, 0);
                    move = CheckPos(this.transform.localPosition.x, AllowMove.x, delta.x, MaxPos.x);
                }
                else if (AllowMove.y != 0)
                {
                    delta = new Vector3(0, delta.y * MoveMapping, 0);
                    move = CheckPos(this.transform.localPosition.y, AllowMove.y, delta.y, MaxPos.y);
                }
                else if (AllowMove.z != 0)
                {
                    delta = new Vector3(0, 0, delta.x * MoveMapping);
                    move = CheckPos(this.transform.localPosition.z, AllowMove.z, delta.z, MaxPos.z);
                }

                if (move)
                {
                    this.transform.localPosition += delta;
                }

                LastPosition = position;
            }
        }
        else if (MoveType == MovableType.Rotatable)
        {
            RotateWithPosition(position);
        }
    }

    public void StopMove()
    {
        IsMoving = false;
        IsSettling = true;
        if (RotateObject)
            StartEuler = RotateObject.localRotation.eulerAngles;
    }

    /// <summary>
    /// Blocks only steps heading toward the limit once pos is already past max. For a negative
    /// allow the limit lies below, so the comparisons flip. Movement back toward OriginalPos, and a
    /// zero delta, always pass.
    /// </summary>
    private bool CheckPos(float pos, float allow, float delta, float max)
    {
        if (allow > 0)
        {
            if (delta > 0 && pos > max)
            {
                return false;
            }
        }
        else
        {
            if (delta < 0 && pos < max)
            {
                return false;
            }
        }

        return true;
    }

    // Use this for initialization
    void Start()
    {
        // MaxPos is the far end of travel. For example, AllowMove (0,3,0) from y=1 allows travel
        // up to y=4.
        OriginalPos = this.transform.localPosition;
        MaxPos = OriginalPos + AllowMove;
    }

    // Update is called once per frame
    void Update()
    {
        if (MoveType == MovableType.Rotatable)
        {
            if (IsSettling)
            {
                Vector3 cur = RotateObject.localRotation.eulerAngles;
                float rotation = 0f;
                float angle;

                if (AllowMove.x > 0)
                {
                    rotation = cur.x;
                }
                else if (AllowMove.y > 0)
                {
                    rotation = cur.y;
                }
                else if (AllowMove.z > 0)
                {
                    rotation = cur.z;
                }

                // Rounds to the nearest multiple of SnapToAngles. With 90, a rotation of 130 gives
                // floor(175/90)*90 = 90, and 350 gives 360.
                angle = Mathf.Floor((rotation + (SnapToAngles * 0.5f)) / SnapToAngles) * SnapToAngles;
                float delta = angle - rotation;
                // Far from the target, each frame covers SettlingSpeed*deltaTime of the remaining
                // gap (20*0.016 = 32%). Within 1 degree the full gap is applied, so the next frame
                // sees under 0.01 and settles.
                if (Mathf.Abs(delta) > 1f)
                {
                    //use speed
                    delta *= SettlingSpeed * Time.deltaTime;
                }

                if (Mathf.Abs(delta) < 0.01f)
                {
                    Settle();
                }
                else if (AllowMove.x > 0)
                {
                    cur += new Vector3(delta, 0, 0);
                }
                else if (AllowMove.y > 0)
                {
                    cur += new Vector3(0, delta, 0);
                }
                else if (AllowMove.z > 0)
                {
                    cur += new Vector3(0, 0, delta);
                }

                RotateObject.localRotation = Quaternion.Euler(cur);
            }
        }
        else if (IsSettling)
        {
            Settle();
        }
    }

    void Settle()
    {
        IsSettling = false;
        GameManager.instance.InteractingObjectStoppedMoving(this.gameObject);
    }

    float RotateWithPosition(Vector3 position)
    {
        Vector3 v3 = Camera.main.WorldToScreenPoint(RotateObject.transform.position);
        position.x = position.x - v3.x;
        position.y = position.y - v3.y;
        float target_Angle = Mathf.Atan2(position.y, -position.x) * Mathf.Rad2Deg;
        target_Angle -= StartAngle;

        Vector3 angle = StartEuler;

        if (AllowMove.x > 0)
        {
            // The offset is negated when a different component of StartEuler exceeds 100: the x
            // axis checks y, y checks z, and z checks x.
            if (StartEuler.y > 100)
                target_Angle *= -1f;

            angle += new Vector3(target_Angle, 0, 0);
        }
        else if (AllowMove.y > 0)
        {
            if (StartEuler.z > 100)
                target_Angle *= -1f;

            angle += new Vector3(0, target_Angle, 0);

        }
        else if (AllowMove.z > 0)
        {
            if (StartEuler.x > 100)
                target_Angle *= -1f;

            angle += new Vector3(0, 0, target_Angle);

        }

        RotateObject.localRotation = Quaternion.Euler(angle);

        return target_Angle;
    }
}
