/*
 * Keeps particles from one shared particle system only while the objects they belong to stay
 * alive. Init records an object with its position, normal, duration, particle count and the
 * Destructible found in its parents. Update counts every entry down and, as soon as any entry is
 * dead, clears the whole system, drops every dead entry and emits again for the survivors, using
 * their remaining time as lifetime. With no entries left, it stays idle until Init is called
 * again.
 */
using UnityEngine;
using System.Collections.Generic;

public class StopParticleOnDestroyObject : MonoBehaviour
{
    /// <summary>
    /// One tracked emission: where and how many particles to draw, and what must stay alive for
    /// them.
    /// </summary>
    class ParticleObject
    {
        public GameObject activeObject;
        public Vector3 particlePosition;
        public Vector3 particleNormal;
        public Destructible destructible;
        public float timeLeft;
        public float shockDuration;
        public int numParticles;
    }

    public ParticleSystem system;
    /// <summary>
    /// True while entries may exist; Update does nothing when it is false.
    /// </summary>
    private bool _active;

    private List<ParticleObject> _activeObjectsList = new List<ParticleObject>();

    // Use this for initialization
    public void Init(GameObject obj, Vector3 position, Vector3 normal, float duration, int particles)
    {
        // A null object is ignored. Init only records the entry and does not emit, and an object
        // with no Destructible in its parents is dropped on the next Update.
        if (obj != null)
        {
            ParticleObject po = new ParticleObject();
            po.activeObject = obj;
            po.particlePosition = position;
            po.particleNormal = normal;
            po.destructible = Util.FindComponentInParents<Destructible>(obj);
            po.timeLeft = duration;
            po.shockDuration = duration;
            po.numParticles = particles;
            _activeObjectsList.Add(po);
            _active = true;
        }
    }

    void Update()
    {
        if (_active)
        {
            // update timers
            for (int i = 0; i < _activeObjectsList.Count; i++)
            {
                // Timers run down before the checks, so an entry that reaches zero this frame is
                // already treated as dead.
                _activeObjectsList[i].timeLeft -= Time.deltaTime;
            }

            for (int i = 0; i < _activeObjectsList.Count; i++)
            {
                if (_activeObjectsList[i].activeObject == null ||
                    !_activeObjectsList[i].activeObject.activeInHierarchy ||
                    _activeObjectsList[i].destructible == null ||
                    _activeObjectsList[i].destructible.IsDestroyed() ||
                    _activeObjectsList[i].timeLeft <= 0)
                {
                    // the object is dead
                    CheckAndClearAndCreate();
                    // One call handles every dead entry, so the scan stops here; the list has also
                    // just changed.
                    break;
                }
            }
        }
    }

    private void CheckAndClearAndCreate()
    {
        // Clearing removes all live particles, the survivors' too, which is why they are emitted
        // again below.
        system.Clear();

        // Uses the same death test as Update.
        _activeObjectsList.RemoveAll(po =>
        {
            return (po.activeObject == null ||
                        !po.activeObject.activeInHierarchy ||
                        po.destructible == null ||
                        po.destructible.IsDestroyed() ||
                        po.timeLeft <= 0);
        });

        // With no survivors, the component goes idle instead of emitting.
        if (_activeObjectsList.Count > 0)
        {
            for (int i = 0; i < _activeObjectsList.Count; i++)
            {
                // The new lifetime is the time still left; e.g. duration 3 with 1 second left
                // emits particles living 1 second.
                EmitParticles(_activeObjectsList[i].particlePosition, _activeObjectsList[i].particleNormal, _activeObjectsList[i].timeLeft, _activeObjectsList[i].numParticles);
            }
        }
        else
            _active = false;
    }

    /// <summary>
    /// Moves the shared system, turns it to face along the normal and emits with the given start
    /// lifetime. These settings persist into the next emit.
    /// </summary>
    private void EmitParticles(Vector3 position, Vector3 normal, float lifetime, int particles)
    {
        system.startLifetime = lifetime;

        system.transform.position = position;
        system.transform.forward = normal;

        system.Emit(particles);
    }
}
