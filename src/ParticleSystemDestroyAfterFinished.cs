using UnityEngine;

/// <summary>
/// Handles the destroying of the gameObject as soon as the particle system of ALL child gameObjects are finished. Add this
/// script on a gameObject that comes with at least one particle system object underneath it.
/// </summary>
public class ParticleSystemDestroyAfterFinished : MonoBehaviour
{
    // store the child gameObjecst with particle systems
    private ParticleSystem[] allParticleSystems;


    // Start is called before the first frame update
    void Start()
    {
        // grab all particle system in the child hierarchy
        allParticleSystems = GetComponentsInChildren<ParticleSystem>();
    }

    // Update is called once per frame
    void Update()
    {
        // setup an iterator for the loop
        int _i = 0;

        // set the number of particle systems alive back to 0
        int _numberOfParticleSystemsCurrentlyAlive = 0;

        // check if the grabbed particle systems are still 'alive'
        // Destruction happens on the first frame where none of the child systems is alive. With no
        // ParticleSystem children, that is the very first Update.
        for (; _i < allParticleSystems.Length; _i++)
        {
            if (allParticleSystems[_i].IsAlive())
            {
                _numberOfParticleSystemsCurrentlyAlive++;
            }
        }

        // if none of the particle systems are alive anymore, destroy the gameObject
        if (_numberOfParticleSystemsCurrentlyAlive == 0)
        {
            Destroy(gameObject);
        }
    }
}
