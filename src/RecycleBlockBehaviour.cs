/*
 * Each frame pins recycleBlock at x = 0, following the scroll's y minus posClamp clamped to
 * -190..3500, and shows recycleFade only below zero. At exactly zero the fade is left unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
public class RecycleBlockBehaviour : MonoBehaviour
{
	public RectTransform recycleBlock;
	public RectTransform scroll;
	public GameObject recycleFade;
	public float posClamp;

	private void Update()
	{
		recycleBlock.anchoredPosition = new Vector2(0, Mathf.Clamp(scroll.anchoredPosition.y - posClamp, -190, 3500));
		if(recycleBlock.anchoredPosition.y > 0 && recycleFade.activeSelf)
		{
			recycleFade.SetActive(false);
		}
		else if(recycleBlock.anchoredPosition.y < 0 && !recycleFade.activeSelf)
		{
			recycleFade.SetActive(true);
		}
	}
}
