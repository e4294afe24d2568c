using UnityEngine;

/// <summary>
/// Both Unity message methods are empty, so this component adds no behaviour of its own.
/// </summary>
public class DialogOption : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
