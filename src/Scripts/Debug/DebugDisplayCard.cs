using UnityEngine;
using DisplayScripts;

public class DebugDisplayCard : MonoBehaviour
{
    /// <summary>
    /// Reference to the card that is going to be shown
    /// </summary>
    public CreatureCardDisplayer _creatureCardDisplayer;
    
    /// <summary>
    /// Reference to the card data it's going to be showing.
    /// </summary>
    public CreatureScriptableObject _creatureScriptableObject;
    
    CreatureInstance creatureInstance;
    
    /// <summary>
    /// Flag to indicate if the card should be displayed.
    /// </summary>
    public bool displayOnUpdate;
    
    // Update is called once per frame
    void Update()
    {}

    void DebugDisplay()
    {
      if(creatureInstance == null || creatureInstance.CreatureData != _creatureScriptableObject)
      {
          creatureInstance = new CreatureInstance(_creatureScriptableObject);
      }
      _creatureCardDisplayer.DisplayCreature(creatureInstance);
    }
}
