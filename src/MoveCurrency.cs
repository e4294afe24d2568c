/*
 * Plays a coin-burst UI animation for two currencies. Each broadcast message with id 1068 posts a
 * sound event and starts two independent coroutines at once, one per currency. Each coroutine
 * spawns three invisible copies of its prefab at a start marker and pops them out one after
 * another with DOTween. It then flies them to a destination marker and destroys them after a fixed
 * wait. The two routines differ only in stagger, offsets and rotations.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using UniRx;

public class MoveCurrency : MonoBehaviour
{
	/// <summary>
	/// UI prefabs copied for every coin; each needs an Image, because the coroutines fade it
	/// through GetComponent&lt;Image&gt;().
	/// </summary>
	[SerializeField] GameObject hardCurrencyPrefab;
	[SerializeField] GameObject softCurrencyPrefab;

	/// <summary>
	/// Their localPosition is applied to coins parented under the start marker's parent, so a
	/// flight lands on the marker only when both share that parent's space.
	/// </summary>
	[SerializeField] Transform hardCurrencyDestination;
	[SerializeField] Transform softCurrencyDestination;

	/// <summary>
	/// Coins are created under these markers' parents at their localPosition.
	/// </summary>
	[SerializeField] Transform hardCurrencyStartPos;
	[SerializeField] Transform softCurrencyStartPos;

    private void Awake()
    {
        // AddTo ends the subscription when this object is destroyed; every matching message starts
        // a fresh pair of coroutines, so bursts can overlap.
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == 1068).Subscribe((msg) =>
        {
            AkSoundEngine.PostEvent("CashFly", gameObject);
            StartCoroutine(FlySoftCurrency(softCurrencyPrefab, softCurrencyStartPos, softCurrencyDestination));
            StartCoroutine(FlyHardCurrency(hardCurrencyPrefab, hardCurrencyStartPos, hardCurrencyDestination));
        }).AddTo(this);
    }

    IEnumerator FlySoftCurrency(GameObject currency, Transform startPos, Transform endPos)
	{
		// Keeps the three coins so they can be staggered by index and destroyed together.
		List<GameObject> coins = new List<GameObject>();
		for(int i = 0; i < 3; i++)
		{
			GameObject newCoin = Instantiate(currency, startPos.parent) as GameObject;
			// Coins start fully transparent at 0.4 scale, so each appears only as its own fade-in
			// begins.
			newCoin.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
			newCoin.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
			newCoin.transform.localPosition = startPos.localPosition;
			coins.Add(newCoin);
		}
		// Soft stagger: coin 2 starts at 0.04s, coin 1 at 0.17s and coin 0 at 0.25s.
		yield return new WaitForSeconds(0.04f);
		// Pop phase, 0.2s: grow to 0.8, jump 20 right and 55 up from the spawn point and fade in;
		// the flight starts only when the fade completes.
		coins[2].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f).SetEase(Ease.OutCubic);
		coins[2].transform.DOLocalMove(new Vector3(coins[2].transform.localPosition.x + 20f, coins[2].transform.localPosition.y + 55f, coins[2].transform.localPosition.z), 0.17f).SetEase(Ease.OutCubic);
		coins[2].GetComponent<Image>().DOColor(Color.white, 0.2f).SetEase(Ease.OutCubic).OnComplete(() =>
		{
			// Flight, about 0.6s: reach endPos at 0.57s and finish fading out at 0.54+0.06=0.6s;
			// scale rises to 1 by 0.4s, then the delayed tween shrinks it to 0.7 by 0.6s.
			coins[2].transform.DOLocalMove(endPos.localPosition, 0.57f).SetEase(Ease.InCubic);
			coins[2].GetComponent<Image>().DOColor(new Color(1f, 1f, 1f, 0f), 0.06f).SetDelay(0.54f).SetEase(Ease.OutCubic);
			coins[2].transform.DOScale(new Vector3(1f, 1f, 1f), 0.4f).SetEase(Ease.InCubic);
			coins[2].transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.2f).SetDelay(0.4f).SetEase(Ease.OutCubic);
			coins[2].transform.DORotate(new Vector3(0f, 0f, 35f), 0.54f);
		});

		yield return new WaitForSeconds(0.13f);
		coins[1].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f).SetEase(Ease.OutCubic);
		coins[1].transform.DOLocalMove(new Vector3(coins[1].transform.localPosition.x + 25f, coins[1].transform.localPosition.y + 45f, coins[1].transform.localPosition.z), 0.17f).SetEase(Ease.OutCubic);
		coins[1].GetComponent<Image>().DOColor(Color.white, 0.2f).SetEase(Ease.OutCubic).OnComplete(() =>
		{
			coins[1].transform.DOLocalMove(endPos.localPosition, 0.57f).SetEase(Ease.InCubic);
			coins[1].GetComponent<Image>().DOColor(new Color(1f, 1f, 1f, 0f), 0.06f).SetDelay(0.54f).SetEase(Ease.OutCubic);
			coins[1].transform.DOScale(new Vector3(1f, 1f, 1f), 0.4f).SetEase(Ease.InCubic);
			coins[1].transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.2f).SetDelay(0.4f).SetEase(Ease.OutCubic);
			coins[1].transform.DORotate(new Vector3(0f, 0f, 35f), 0.54f);
		});

		yield return new WaitForSeconds(0.08f);
		coins[0].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f).SetEase(Ease.OutCubic);
		// Coin 0 pops to the left (-19), so the burst spreads to both sides.
		coins[0].transform.DOLocalMove(new Vector3(coins[0].transform.localPosition.x - 19f, coins[0].transform.localPosition.y + 35f, coins[0].transform.localPosition.z), 0.17f).SetEase(Ease.OutCubic);
		coins[0].GetComponent<Image>().DOColor(Color.white, 0.2f).SetEase(Ease.OutCubic).OnComplete(() =>
		{
			coins[0].transform.DOLocalMove(endPos.localPosition, 0.57f).SetEase(Ease.InCubic);
			coins[0].GetComponent<Image>().DOColor(new Color(1f, 1f, 1f, 0f), 0.06f).SetDelay(0.54f).SetEase(Ease.OutCubic);
			coins[0].transform.DOScale(new Vector3(1f, 1f, 1f), 0.4f).SetEase(Ease.InCubic);
			coins[0].transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.2f).SetDelay(0.4f).SetEase(Ease.OutCubic);
			coins[0].transform.DORotate(new Vector3(0f, 0f, 35f), 0.54f);
		});

		// The last coin starts at 0.25s and ends at 0.25+0.2+0.6=1.05s; destroying at 1.25s leaves
		// 0.2s of slack, so longer tweens would be cut off.
		yield return new WaitForSeconds(1f);

		foreach(GameObject coin in coins)
		{
			Destroy(coin);
		}
		coins.Clear();
	}

	/// <summary>
	/// Uses the same spawn, pop and flight scheme as the soft coins, but with no initial wait, a
	/// different stagger and rotation in both phases.
	/// </summary>
	IEnumerator FlyHardCurrency(GameObject currency, Transform startPos, Transform endPos)
	{
		List<GameObject> coins = new List<GameObject>();
		for(int i = 0; i < 3; i++)
		{
			GameObject newCoin = Instantiate(currency, startPos.parent) as GameObject;
			newCoin.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
			newCoin.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
			newCoin.transform.localPosition = startPos.localPosition;
			coins.Add(newCoin);
		}
		// Hard stagger: coin 2 at 0s, coin 1 at 0.08s, coin 0 at 0.25s. The pop starts rotations
		// toward -15, 10 and -15 degrees, and the flight starts rotations toward 30, 0 and 30.
		coins[2].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f).SetEase(Ease.OutCubic);
		coins[2].transform.DOLocalMove(new Vector3(coins[2].transform.localPosition.x + 20f, coins[2].transform.localPosition.y + 55f, coins[2].transform.localPosition.z), 0.17f).SetEase(Ease.OutCubic);
		coins[2].transform.DORotate(new Vector3(0f, 0f, -15f), 0.54f).SetEase(Ease.OutCubic);
		coins[2].GetComponent<Image>().DOColor(Color.white, 0.2f).SetEase(Ease.OutCubic).OnComplete(() =>
		{
			coins[2].transform.DOLocalMove(endPos.localPosition, 0.57f).SetEase(Ease.InCubic);
			coins[2].GetComponent<Image>().DOColor(new Color(1f, 1f, 1f, 0f), 0.06f).SetDelay(0.54f).SetEase(Ease.OutCubic);
			coins[2].transform.DOScale(new Vector3(1f, 1f, 1f), 0.4f).SetEase(Ease.InCubic);
			coins[2].transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.2f).SetDelay(0.4f).SetEase(Ease.OutCubic);
			coins[2].transform.DORotate(new Vector3(0f, 0f, 30f), 0.54f).SetEase(Ease.OutCubic);
		});

		yield return new WaitForSeconds(0.08f);
		coins[1].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f).SetEase(Ease.OutCubic);
		coins[1].transform.DOLocalMove(new Vector3(coins[1].transform.localPosition.x - 15f, coins[1].transform.localPosition.y + 45f, coins[1].transform.localPosition.z), 0.17f).SetEase(Ease.OutCubic);
		coins[1].transform.DORotate(new Vector3(0f, 0f, 10f), 0.54f).SetEase(Ease.OutCubic);
		coins[1].GetComponent<Image>().DOColor(Color.white, 0.2f).SetEase(Ease.OutCubic).OnComplete(() =>
		{
			coins[1].transform.DOLocalMove(endPos.localPosition, 0.57f).SetEase(Ease.InCubic);
			coins[1].GetComponent<Image>().DOColor(new Color(1f, 1f, 1f, 0f), 0.06f).SetDelay(0.54f).SetEase(Ease.OutCubic);
			coins[1].transform.DOScale(new Vector3(1f, 1f, 1f), 0.4f).SetEase(Ease.InCubic);
			coins[1].transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.2f).SetDelay(0.4f).SetEase(Ease.OutCubic);
			coins[1].transform.DORotate(new Vector3(0f, 0f, 0f), 0.54f).SetEase(Ease.OutCubic);
		});

		yield return new WaitForSeconds(0.17f);
		coins[0].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f).SetEase(Ease.OutCubic);
		coins[0].transform.DOLocalMove(new Vector3(coins[0].transform.localPosition.x - 19f, coins[0].transform.localPosition.y + 40f, coins[0].transform.localPosition.z), 0.17f).SetEase(Ease.OutCubic);
		coins[0].transform.DORotate(new Vector3(0f, 0f, -15f), 0.54f).SetEase(Ease.OutCubic);
		coins[0].GetComponent<Image>().DOColor(Color.white, 0.2f).SetEase(Ease.OutCubic).OnComplete(() =>
		{
			coins[0].transform.DOLocalMove(endPos.localPosition, 0.57f).SetEase(Ease.InCubic);
			coins[0].GetComponent<Image>().DOColor(new Color(1f, 1f, 1f, 0f), 0.06f).SetDelay(0.54f).SetEase(Ease.OutCubic);
			coins[0].transform.DOScale(new Vector3(1f, 1f, 1f), 0.4f).SetEase(Ease.InCubic);
			coins[0].transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.2f).SetDelay(0.4f).SetEase(Ease.OutCubic);
			coins[0].transform.DORotate(new Vector3(0f, 0f, 30f), 0.54f).SetEase(Ease.OutCubic);
		});

		// Coin 0 finishes at 0.25+0.8=1.05s, so removing all three at 1.25s comes after every
		// flight and fade.
		yield return new WaitForSeconds(1f);

		foreach(GameObject coin in coins)
		{
			Destroy(coin);
		}
		coins.Clear();
	}
}
