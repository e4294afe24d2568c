using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

/// <summary>
/// One reel of the slot machine: a strip of symbols (each named after its symbol id) that
/// AccelerateReel spins for spinTime, then stops on a random symbol. The stop symbol and the two
/// after it fill the reel's cells, top to bottom, and the reel reports MSG_REEL_SPINNED.
/// </summary>
public class ReelBehaviour : MonoBehaviour
{
    public List<Transform> symbols;
    public List<CellData> cells;

    public float spinTime = 1f;
    public float speed = 20f;           // symbols per second
    public float symbolHeight = 1f;

    float position;

    void Start()
    {
        Stop(0);
    }

    public void AccelerateReel()
    {
        StartCoroutine(Spin());
    }

    IEnumerator Spin()
    {
        float time = 0f;

        while (time < spinTime)
        {
            time += Time.deltaTime;
            position += speed * Time.deltaTime;
            PlaceSymbols();

            yield return null;
        }

        Stop(Random.Range(0, symbols.Count));

        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_REEL_SPINNED, null));
    }

    void Stop(int index)
    {
        position = index;
        PlaceSymbols();

        for (int row = 0; row < cells.Count; row++)
        {
            cells[row].symbolID = symbols[(index + row) % symbols.Count].name;
        }
    }

    /// <summary>
    /// The symbol at the reel's position sits in the top row, the next one in the middle row.
    /// </summary>
    void PlaceSymbols()
    {
        for (int i = 0; i < symbols.Count; i++)
        {
            float slot = Mathf.Repeat(i - position, symbols.Count);
            symbols[i].localPosition = new Vector3(0f, (1f - slot) * symbolHeight, 0f);
        }
    }
}
