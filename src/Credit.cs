using UnityEngine;

public class Credit : MonoBehaviour
{
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Removes the whole credit object; MainMenu also destroys it when the menu goes away.
    /// </summary>
    public void OnCloseButton()
    {
        Destroy(gameObject);
    }
}
