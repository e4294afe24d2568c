/*
 * Drives an item-placement panel: UI buttons, two sliders and a draggable anchor image pass their
 * events out through static delegate hooks, while room messages from the UniRx broker set the
 * panel up. Awake first picks the camera pan range for the current house, then subscribes to the
 * messages, each subscription lasting until this object is destroyed. Item messages place the
 * anchor in screen space just below the selected object, moving the camera first when the item
 * lies within range. While the anchor is held, Update makes it follow the pointer and reports its
 * world position; the main-room and back messages restore the controls and hide the panel.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Lean.Common;
using Lean.Touch;

public class EventGenerator : MonoBehaviour
{
    /// <summary>
    /// Static hooks shared by every instance; each is checked for null before it is called, so with
    /// no handler attached a click or drag does nothing beyond its local effects.
    /// </summary>
    public static OnButtonClickDelete buttonClickDelete;
    public static OnButtonClickDelete buttonClickConfrim;
    public static OnSliderChangeValue onSliderChangeValue;
    public static OnPointerUp onPointerUpSlider;
    public static OnPointerDown onPointerDownSlider;
    public static OnSliderScaleValue onSliderScaleValue;
    public static OnSliderScaleUp onSliderScaleUp;
    public static OnAnchorPosition onAnchorPosition;
    public static EventGenerator.OnAnchorUp onOnAnchorUp;
    public static EventGenerator.OnAnchorDown onOnAnchorDown;

    [SerializeField]
    private Slider rotateSlider;
    [SerializeField]
    private Slider scaleSlider;
    [SerializeField]
    private GameObject arrowAnimation;
    [SerializeField]
    private GameObject customizeBar;
    [SerializeField]
    private GameObject rewardPlacement;
    [SerializeField]
    private Image anchor;

    private Canvas canvas;
    private Vector3 startPosAnchor;
    [SerializeField]
    private Transform startPoint;
    [SerializeField]
    private Transform cam;
    [SerializeField]
    private Sprite anchorAvailable;
    [SerializeField]
    private Sprite anchorUnvailable;
    [SerializeField]
    private Button confirmBtn;
    [SerializeField]
    private Button deleteBtn;

    private float offsetX;
    private float offsetY;

    /// <summary>
    /// Half-width of the x band in which selecting an item pans the camera; Range sets it, and it
    /// stays at 14 when the house number is not matched.
    /// </summary>
    private float rangeX = 14;
    /// <summary>
    /// True between AnchorDown and AnchorUp; Update only moves the anchor while it is set.
    /// </summary>
    private bool isAnchorDown;

    /// <summary>
    /// Registers all six broker subscriptions; called once from Awake, and AddTo disposes each when
    /// this component is destroyed.
    /// </summary>
    private void Enabled()
    {
        MessageBroker.Default
            .Receive<MessageBase>()
            .Where(msg => msg.id == (int)ServiceShareData.MSG_ROOM_SET_SCALE)
            .Subscribe(a =>
            {
                // The sender must be a RewardTransformation; any other sender makes this cast
                // throw an InvalidCastException.
                var reward = (RewardTransformation)a.sender;

                // When both scale percentage limits are zero the scale slider is hidden; any
                // non-zero limit shows it.
                if(reward.MaxPercentageScale == 0 && reward.MinPercentageScale == 0)
                {
                    scaleSlider.gameObject.SetActive(false);

                }
                else
                {
                    scaleSlider.gameObject.SetActive(true);
                }

                if(reward.isObjectRotation)
                {
                    rotateSlider.gameObject.SetActive(true);
                }
                else
                {
                    rotateSlider.gameObject.SetActive(false);

                }

                // The payload is a Vector3 and only its x becomes the slider value, raised to
                // minValue when below it, e.g. minValue 0.5 and x 0.3 give 0.5.
                var rot = (Vector3)a.data;

                if(scaleSlider.minValue > rot.x)
                {
                    scaleSlider.value = scaleSlider.minValue;
                }
                else
                {
                    scaleSlider.value = rot.x;
                }
            })
            .AddTo(this);

        MessageBroker.Default
            .Receive<MessageBase>()
            .Where(msg => msg.id == (int)ServiceShareData.MSG_ROOM_SWAP_SPRITE_ANCHOR)
            .Subscribe(a =>
            {
                // The payload is an int handed to SpriteSwap, where only 0 and 1 change anything.
                int d = (int)a.data;

                SpriteSwap(d);
            })
            .AddTo(this);

        MessageBroker.Default
            .Receive<MessageBase>()
            .Where(msg => msg.id == (int)ServiceShareData.MSG_ROOM_TRANSFORMATION_ITEM)
            .Subscribe(a =>
            {
                startPosAnchor = anchor.transform.position;

                // The payload is the selected GameObject and must carry a MeshFilter; the mesh
                // bounds height is later multiplied by localScale.y to find the item's on-screen
                // height.
                Vector3 meshSizeVector = ((GameObject)a.data).GetComponent<MeshFilter>().mesh.bounds.size;
                Vector3 pos = ((GameObject)a.data).transform.position;
                Vector3 rot = ((GameObject)a.data).transform.localScale;
                string tag = ((GameObject)a.data).tag;

                SelectPositionAnchor(meshSizeVector, pos, rot, tag);

                // Turning the bar off and on again re-runs its enable callbacks even when it was
                // already showing.
                customizeBar.SetActive(false);
                customizeBar.SetActive(true);
            })
            .AddTo(this);

        MessageBroker.Default
            .Receive<MessageBase>()
            .Where(msg => msg.id == (int)ServiceShareData.MSG_ROOM_DEFAULT_POSITION_ANCHOR)
            .Subscribe(a =>
            {
                startPosAnchor = anchor.transform.position;

                Vector3 meshSizeVector = ((GameObject)a.data).GetComponent<MeshFilter>().mesh.bounds.size;
                Vector3 pos = ((GameObject)a.data).transform.position;
                Vector3 rot = ((GameObject)a.data).transform.localScale;
                string tag = ((GameObject)a.data).tag;

                StartPositionAnchor(meshSizeVector, pos, rot, tag);

                rotateSlider.gameObject.SetActive(false);
                scaleSlider.gameObject.SetActive(false);

                anchor.sprite = anchorAvailable;
                // Pulses the anchor to 1.3 scale and back every half second without end; the tween
                // id is the anchor's instance id so AnchorDown can kill it.
                anchor.transform.DOScale(new Vector3(1.3f, 1.3f, 1.3f), 0.5f).SetEase(Ease.Linear).SetId(anchor.GetInstanceID()).SetLoops(-1, LoopType.Yoyo);

                customizeBar.SetActive(false);
                customizeBar.SetActive(true);
            })
            .AddTo(this);


        MessageBroker.Default
            .Receive<MessageBase>()
            .Where(msg => msg.id == (int)ServiceShareData.MSG_ROOM_MAIN)
            .Subscribe(_ =>
            {
                // Unity cannot start a coroutine on an inactive GameObject, so the message is
                // ignored while the panel is hidden.
                if (gameObject.activeSelf)
                {

                    StartCoroutine(SetEnableButtons());
                }
            })
            .AddTo(this);

        MessageBroker.Default
            .Receive<MessageBase>()
            .Where(msg => msg.id == (int)ServiceShareData.MSG_HARDWARE_BACK)
            .Subscribe(_ =>
            {
                // Unlike the main-room path, this hides the panel at once, with no 0.1 second wait
                // and no slide.
                rewardPlacement.SetActive(false);
                gameObject.SetActive(false);
                confirmBtn.interactable = true;

                deleteBtn.interactable = true;

                scaleSlider.interactable = true;
                rotateSlider.interactable = true;
            })
            .AddTo(this);
    }

    /// <summary>
    /// Maps the current house number to rangeX, e.g. house 2 gives 24, so items with x strictly
    /// between -24 and 24 pull the camera; other numbers only log and leave rangeX as it was.
    /// </summary>
    private void Range()
    {
        switch (MainRoot.Instance.mainModel.currentNumberHouse)
        {
            case 0: rangeX = 14; break;
            case 1: rangeX = 17; break;
            case 2: rangeX = 24; break;
            case 3: rangeX = 29; break;
            case 4: rangeX = 33; break;
            default: Debug.Log("Such district not found..."); break;
        }
    }
  
    private void Awake()
    {
        // Range is read only here, so a later change of house does not update rangeX for this
        // instance.
        Range();
        Enabled();
    }

    public void DeleteObject()
    {
        // Plays the ButtonUI sound event on this object, then calls the delete hook if one is set.
        AkSoundEngine.PostEvent("ButtonUI", gameObject);

        if (buttonClickDelete != null)
            buttonClickDelete();
    }

    public void ConfrimBtn()
    {
        // Same sound as delete, then the confirm hook if one is set.
        AkSoundEngine.PostEvent("ButtonUI", gameObject);

        if(buttonClickConfrim != null)
            buttonClickConfrim();
    }

    public void Rotation()
    {
        if (onSliderChangeValue != null)
            onSliderChangeValue(rotateSlider.value);
    }

    public void OnPointerUpSliderRotation()
    {
        if (onPointerUpSlider != null)
            onPointerUpSlider();
    }

    public void OnPointerDownSliderRotation()
    {
        if (onPointerDownSlider != null)
            onPointerDownSlider();
    }

    public void Scale()
    {
        if (onSliderScaleValue != null)
            onSliderScaleValue(scaleSlider.value);
    }

    public void ScaleUp()
    {
        if (onSliderScaleUp != null)
            onSliderScaleUp();
    }

    public void AnchorDown()
    {
        isAnchorDown = true;

        if (onOnAnchorDown != null)
            onOnAnchorDown();

        // Stops the pulsing tween started by the default-anchor message, found by the same
        // instance id, and undoes the scale it left behind.
        DOTween.Kill(anchor.GetInstanceID());
        anchor.gameObject.transform.localScale = Vector3.one;
    }

    private void Update()
    {
        if(isAnchorDown)
        {
            // Set every frame the anchor is held, before the anchor moves.
            RewardTransformation.isOnDown = true;
            
            // Above 0.7 the anchor follows the pointer on both axes, or only vertically when
            // CameraMove.isBoundCam is set; otherwise only x follows and the anchor keeps its
            // height.
            if(CameraMove.mousePosition.y > 0.7)
            {
               
                if(!CameraMove.isBoundCam)
                {
                    anchor.transform.position = new Vector3(Input.mousePosition.x, Input.mousePosition.y);

                }
                else
                {
                    anchor.transform.position = new Vector3(anchor.transform.position.x, Input.mousePosition.y);

                }
            }
            else
            {
                anchor.transform.position = new Vector3(Input.mousePosition.x, anchor.transform.position.y);
            }
           

            // The anchor's pixel position is converted through the main camera and passed to
            // onAnchorPosition on each frame the anchor is held.
            Vector3 anchorScreenPoint = Camera.main.ScreenToWorldPoint(anchor.transform.position);

            if (onAnchorPosition != null)
                onAnchorPosition(anchorScreenPoint);
        }
    }

    public void BeginDrag()
    {
        offsetX = anchor.transform.position.x - Input.mousePosition.x;
        offsetY = anchor.transform.position.y - Input.mousePosition.y;
    }

    public void StartPositionAnchor(Vector3 mesh, Vector3 pos, Vector3 scale, string tag)
    {
        Vector2 viewportPoint = RectTransformUtility.WorldToScreenPoint(Camera.main, GameObject.Find("BoxSizeItem").transform.position);
        // On-screen height of the item: the pixel offset between its pivot and a point mesh height
        // times y scale above it; Abs below makes its sign irrelevant.
        Vector3 meshSize = RectTransformUtility.WorldToScreenPoint(Camera.main, pos + Vector3.up * mesh.y * scale.y) - RectTransformUtility.WorldToScreenPoint(Camera.main, pos);
        Vector3 scaleSize = RectTransformUtility.WorldToScreenPoint(Camera.main, scale);
        Vector3 posSize = RectTransformUtility.WorldToScreenPoint(Camera.main, pos);

        // Carpets get the anchor a fixed 200 pixels below their pivot; other items go a further
        // half of their screen height down, e.g. pivot at y 900 and height 300 give 900 - 150 -
        // 200 = 550.
        if(tag == "Carpet")
        {
            anchor.transform.position = new Vector3(posSize.x, posSize.y - 200, 0);
        }
        else
        {
            anchor.transform.position = new Vector3(posSize.x, posSize.y - Mathf.Abs(meshSize.y) / 2 - 200, 0);
        }

        // Clamps in the parent's local space: a local y below -760 is raised to -760 while x and z
        // stay as computed.
        if(anchor.transform.localPosition.y < -760f)
        {
            anchor.transform.localPosition = new Vector3(anchor.transform.localPosition.x, -760f, anchor.transform.localPosition.z);
        }
    }

    public void SelectPositionAnchor(Vector3 mesh, Vector3 pos, Vector3 scale, string tag)
    {
        // Hidden while the camera may be moving and shown again once it is placed.
        anchor.gameObject.SetActive(false);

        // Only items strictly inside plus or minus rangeX pan the camera, e.g. with rangeX 14 an
        // item at x 10 moves the camera to x 10 over half a second, while one at x 20 leaves it
        // still.
        if (pos.x < rangeX && pos.x > -rangeX)
        {
            // Projection waits for OnComplete because screen positions depend on where the camera
            // ends up; computing them earlier would place the anchor against the old view.
            cam.DOMoveX(pos.x, 0.5f).OnComplete(() =>
            {
                Vector3 meshSizeVector = RectTransformUtility.WorldToScreenPoint(Camera.main, pos + Vector3.up * mesh.y * scale.y) - RectTransformUtility.WorldToScreenPoint(Camera.main, pos);
                Vector3 scaleVector = RectTransformUtility.WorldToScreenPoint(Camera.main, scale);
                Vector3 posVector = RectTransformUtility.WorldToScreenPoint(Camera.main, pos);

                if (tag == "Carpet")
                {
                    anchor.transform.position = new Vector3(posVector.x, posVector.y - 200, 0);
                }
                else
                {
                    anchor.transform.position = new Vector3(posVector.x, posVector.y - Mathf.Abs(meshSizeVector.y) / 2 - 200, 0);
                }

                anchor.gameObject.SetActive(true);
                if (anchor.transform.localPosition.y < -760f)
                {
                    anchor.transform.localPosition = new Vector3(anchor.transform.localPosition.x, -760f, anchor.transform.localPosition.z);
                }
            });
        }
        else
        {
            // Out of range the camera stays put, so the same placement runs straight away.
            Vector3 meshSizeVector = RectTransformUtility.WorldToScreenPoint(Camera.main, pos + Vector3.up * mesh.y * scale.y) - RectTransformUtility.WorldToScreenPoint(Camera.main, pos);
            Vector3 scaleVector = RectTransformUtility.WorldToScreenPoint(Camera.main, scale);
            Vector3 posVector = RectTransformUtility.WorldToScreenPoint(Camera.main, pos);

            if (tag == "Carpet")
            {
                anchor.transform.position = new Vector3(posVector.x, posVector.y - 200, 0);
            }
            else
            {
                anchor.transform.position = new Vector3(posVector.x, posVector.y - Mathf.Abs(meshSizeVector.y) / 2 - 200, 0);
            }

            anchor.gameObject.SetActive(true);
            if (anchor.transform.localPosition.y < -760f)
            {
                anchor.transform.localPosition = new Vector3(anchor.transform.localPosition.x, -760f, anchor.transform.localPosition.z);
            }
        }
    }

    /// <summary>
    /// 0 shows the unavailable sprite and blocks Confirm, 1 restores both; any other number leaves
    /// them unchanged.
    /// </summary>
    private void SpriteSwap(int number)
    {
        switch (number)
        {
            case 0: anchor.sprite = anchorUnvailable; confirmBtn.interactable = false; break;
            case 1: anchor.sprite = anchorAvailable; confirmBtn.interactable = true; break;
        }
    }

    public void AnchorUp()
    {
        // Cleared first so Update stops moving the anchor before the hook runs.
        isAnchorDown = false;

        if (onOnAnchorUp != null)
            onOnAnchorUp();
    }

    /// <summary>
    /// Counterpart of SetEnableButtons: blocks both buttons and both sliders and hides the anchor;
    /// the main-room and back messages turn the controls back on.
    /// </summary>
    public void SetDisableButtons()
    {
        confirmBtn.interactable = false;
        deleteBtn.interactable = false;

        scaleSlider.interactable = false;
        rotateSlider.interactable = false;
        anchor.gameObject.SetActive(false);
    }

    private IEnumerator SetEnableButtons()
    {
        yield return new WaitForSeconds(0.1f);

        confirmBtn.interactable = true;
        deleteBtn.interactable = true;

        scaleSlider.interactable = true;
        rotateSlider.interactable = true;

        anchor.gameObject.SetActive(false);

        // Slides the panel 200 units down over one second, then hides it and moves it 200 back up
        // so the next activation starts where it was; z is reset to 0 on the way.
        gameObject.transform.DOLocalMoveY(gameObject.transform.localPosition.y - 200, 1).OnComplete(() =>
        {
            gameObject.SetActive(false);
            gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y + 200, 0);
            anchor.gameObject.SetActive(true);
        });
        // Runs right after the tween starts, so the reward placement object hides without waiting
        // for the slide.
        rewardPlacement.SetActive(false);
    }

    /// <summary>
    /// Nested delegate types behind the static hooks; the slider value hooks take a float, the
    /// anchor position hook a Vector3, the rest nothing.
    /// </summary>
    public delegate void OnButtonClickDelete();
    public delegate void OnButtonClickConfrim();
    public delegate void OnSliderChangeValue(float value);
    public delegate void OnPointerDown();
    public delegate void OnPointerUp(); 
    public delegate void OnSliderScaleValue(float value);
    public delegate void OnSliderScaleUp();
    public delegate void OnAnchorPosition(Vector3 position);
    public delegate void OnAnchorUp();
    public delegate void OnAnchorDown();
}
