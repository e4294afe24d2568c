/*
 * Places reward objects in the scene and keeps a shared registry of grab points grouped by
 * animation type. On start it subscribes to messages with id 1073, restores saved rewards and
 * collects every active TypeAnimation into the registry. Each 1073 message carries a Reward whose
 * prefab AddPoints instantiates, sizes, registers and hands to the edit UI before publishing id
 * 1065. RemoveListActions prunes destroyed transforms before each addition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PointsActionsAnimations : MonoBehaviour
{
    /// <summary>
    /// The latest Reward received; AddPoints uses its prefab name both to load and to name the
    /// object.
    /// </summary>
    private Reward prefab;

    [HideInInspector] [SerializeField] Slider sliderScaleReward;
    [HideInInspector] [SerializeField] Slider sliderRotationReward;
    [HideInInspector] [SerializeField] Button deleteReward;
    [HideInInspector] [SerializeField] GameObject arrowAnimation;
    [HideInInspector] [SerializeField] GameObject anchor;
    
    /// <summary>
    /// Static, so it outlives this component and is shared by every instance; each entry pairs an
    /// animation name with the transforms using it.
    /// </summary>
    public static List<PointActions> pointActionsAI = new List<PointActions>();

    void Start()
    {
        // Subscribed before loading runs; AddTo ends the subscription when this object is
        // destroyed.
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == 1073).Subscribe(a =>
        {
            prefab = a.data as Reward;
            AddPoints();
        }).AddTo(this);

        LoadSaveStartItem();
        LoadStartPointAI();
    }

    /// <summary>
    /// Если сохраняли объекты на сцену - подгружаем из Ресурсов. Если это уроверневые объекты - применяем к ним нынешние нужные параметры
    /// </summary>
    void LoadSaveStartItem()
    {
        for (int i = 0; i < MainRoot.Instance.mainModel.saveReward.Count; i++)
        {
            // A saved name matching a resource prefab gets a new copy; otherwise an existing scene
            // object with that name is reused, and entries matching neither are skipped.
            GameObject Czeck = ServiceResources.Load("ItemPrefabs/" + MainRoot.Instance.mainModel.saveReward[i].GetName) as GameObject;

            if(Czeck != null)
            {
                Czeck = Instantiate(Czeck);
            } else
            {
                Czeck = GameObject.Find(MainRoot.Instance.mainModel.saveReward[i].GetName);
            }

            if (Czeck == null)
                continue;

            Czeck.transform.position = MainRoot.Instance.mainModel.saveReward[i].GetPosition;
            Czeck.transform.eulerAngles = MainRoot.Instance.mainModel.saveReward[i].GetRotation;
            Czeck.transform.localScale = MainRoot.Instance.mainModel.saveReward[i].GetScale;

            // Replaces the "(Clone)" suffix that Instantiate adds, so the object carries its saved
            // name.
            Czeck.name = MainRoot.Instance.mainModel.saveReward[i].GetName;
        }
    }

    /// <summary>
    /// Находим все объекты, за которые захотят ухватиться питомцы (если добавлять, указывать одинаковый тип анимации), и группируем их точки по типу анимации.
    /// </summary>
    void LoadStartPointAI()
    {
        // FindObjectsOfType returns only active objects, so points on inactive objects are not
        // collected.
        TypeAnimation[] obj = FindObjectsOfType<TypeAnimation>();

        foreach (TypeAnimation point in obj)
        {
            // Matching is by substring: a group named "SitChair" also takes type "Sit", and an
            // empty type joins the first group.
            int s = pointActionsAI.FindIndex(r => r.nameAnimation.Contains(point.typeAnimation));

            if (s >= 0)
            {
                pointActionsAI[s].targetPosition.Add(point.transform);
            }
            else
            {
                PointActions point2 = new PointActions();
                point2.nameAnimation = point.typeAnimation;
                point2.targetPosition.Add(point.transform);
                pointActionsAI.Add(point2);
            }
        }
    }

    /// <summary>
    /// При уборке объекта, убираем его со спиоска, за объекты, которые будут ухватываться питомцы. Таким образом, они возьмутся за новые, а не прервутся в действии
    /// </summary>
    public static void RemoveListActions()
    {
        for (int i = 0; i < pointActionsAI.Count; i++)
        {
            // Walks backwards, so RemoveAt never shifts an index still to be visited; Unity's ==
            // null is true for destroyed objects. Emptied groups are kept.
            for (int j = pointActionsAI[i].targetPosition.Count - 1; j >= 0; j--)
            {
                if (pointActionsAI[i].targetPosition[j] == null)
                {
                    pointActionsAI[i].targetPosition.RemoveAt(j);
                }
            }
        }
    }

    /// <summary>
    /// При добавлении наград на сцену - устанавливаем ей определенные параметры. 
    /// После добавления, включаются интерактивные элементы - кнопка удаления награды и т.д.
    /// </summary>
    void AddPoints()
    {
        // Pruned first, so destroyed points do not stay beside the new one.
        RemoveListActions();

        GameObject Czeck = Instantiate(ServiceResources.Load("ItemPrefabs/" + prefab.prefab)) as GameObject;

        RewardTransformation componentCzeck = Czeck.GetComponent<RewardTransformation>();
        // World-space half-size of the first BoxCollider found on the object or its children.
        componentCzeck.extents = componentCzeck.GetComponentInChildren<BoxCollider>().bounds.extents;

        string nameAnimation = string.Empty;

        Transform Li = GameObject.Find("BoxSizeItem").transform;

        Czeck.transform.position = Li.position;
        
        // The animation type comes from a child named "Point"; without one, it stays empty.
        if (componentCzeck.transform.Find("Point") != null)
        {
            nameAnimation = componentCzeck.transform.Find("Point").GetComponent<TypeAnimation>().typeAnimation;
        }

        componentCzeck.isActiveTransformation = true;
        componentCzeck.EnableTransformationEvents();

        componentCzeck.saveCurrentScale = Vector3.one;

        if (componentCzeck.isDeleteReward)
            deleteReward.gameObject.SetActive(true);
        else
            deleteReward.gameObject.SetActive(false);

        Czeck.name = prefab.prefab;

        InteractObjectPlayer.isInteractionObjects = true;
        RewardTransformation.isRewardTransformation = true;

        // The scale slider is hidden only when both percentages are zero; its range is set in
        // either case.
        if (componentCzeck.MaxPercentageScale == 0.0f && componentCzeck.MinPercentageScale == 0.0f)
            sliderScaleReward.gameObject.SetActive(false);
        else
            sliderScaleReward.gameObject.SetActive(true);

        // Example: Min 20 and Max 50 give a range from 0.8 to 1.5, and value 1 sits at the
        // unscaled end of neither side.
        sliderScaleReward.minValue = 1.0f - componentCzeck.MinPercentageScale / 100.0f;
        sliderScaleReward.maxValue = 1.0f + componentCzeck.MaxPercentageScale / 100.0f;
        sliderScaleReward.value = 1;

        if (componentCzeck.isObjectRotation)
            sliderRotationReward.gameObject.SetActive(true);
        else
            sliderRotationReward.gameObject.SetActive(false);

        // Only the first child is registered, and only if its tag contains "Point"; the name used
        // comes from the child named "Point", which may be a different child.
        if (Czeck.transform.childCount > 0)
            if (Czeck.transform.GetChild(0).tag.Contains("Point"))
            {
                if (pointActionsAI.Count > 0)
                {
                    // Uses the same substring grouping as at load; an empty name joins the first
                    // group.
                    int s = pointActionsAI.FindIndex(r => r.nameAnimation.Contains(nameAnimation));

                    if (s >= 0)
                    {
                        pointActionsAI[s].targetPosition.Add(Czeck.transform.GetChild(0).transform);
                    }
                    else
                    {
                        PointActions point2 = new PointActions();
                        point2.nameAnimation = nameAnimation;
                        point2.targetPosition.Add(Czeck.transform.GetChild(0).transform);
                        pointActionsAI.Add(point2);
                    }
                }
                else
                {
                    PointActions point2 = new PointActions();
                    point2.nameAnimation = nameAnimation;
                    point2.targetPosition.Add(Czeck.transform.GetChild(0).transform);
                    pointActionsAI.Add(point2);
                }
            }

        // Largest mesh bounds dimension in the mesh's own space, before the object's scale.
        float maxAxis =
        (new List<float>() { Czeck.GetComponent<MeshFilter>().mesh.bounds.size.x,
                            Czeck.GetComponent<MeshFilter>().mesh.bounds.size.y,
                            Czeck.GetComponent<MeshFilter>().mesh.bounds.size.z }).Max();

        // Example: bounds of 2 x 0.5 x 4 give maxAxis 4, so every scale axis is multiplied by
        // 0.25; meshes of 1 or less keep their scale.
        if (maxAxis > 1.0f)
            Czeck.transform.localScale = new Vector3(Czeck.transform.localScale.x * (1.0f / maxAxis), Czeck.transform.localScale.y * (1.0f / maxAxis), Czeck.transform.localScale.z * (1.0f / maxAxis));

        // Recorded after this normalising, not from the prefab's own scale.
        componentCzeck.startScale = Czeck.transform.localScale;

        componentCzeck.posInCam = Czeck.transform.position;

        anchor.SetActive(true);

        // The camera movement flag is cleared before the new object is published with id 1065.
        CameraMotor.isMoveCamera = false;

        MessageBroker.Default.Publish(MessageBase.Create(this, 1065, Czeck));
    }
}
