using UnityEngine;
using UniRx;

/// <summary>
/// One cell of the slot machine's 3x3 window: row x (0 top, 1 middle, 2 bottom), reel y (0 to 2)
/// and the symbol its reel shows there. When the machine asks for the cells (MSG_SPIN_END), each
/// cell sends itself (MSG_CELL_DATA).
/// </summary>
public class CellData : MonoBehaviour
{
    public int x;
    public int y;
    public string symbolID;

    void Start()
    {
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_SPIN_END).Subscribe(msg =>
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_CELL_DATA, this));
        }).AddTo(this);
    }
}
