/*
 * Recycles instances of one prefab through Unity's ObjectPool. Instances are created as inactive
 * children of this object and switched on and off as they are taken and returned. Each new
 * instance with an IPoolable component is handed this pool. Once this component has been
 * destroyed, taking an instance falls back to a plain Instantiate and releasing one falls back to
 * Destroy, so callers can keep using it without checks.
 */
using UnityEngine;
using UnityEngine.Pool;

public class GenericGameObjectPool : MonoBehaviour
{
    [Header("Pool Settings")]
    [SerializeField] private int defaultCapacity = 10;
    [SerializeField] private int maxSize = 50;

    [Header("Prefab to Pool")]
    [SerializeField] private GameObject prefab;
    private IObjectPool<GameObject> pool;
    private bool destroyed;

    void Awake()
    {
        destroyed = false;

        // The pool does not prewarm; defaultCapacity only sizes its internal stack.
        // collectionCheck makes a second release of the same object throw. Releases that arrive
        // while maxSize objects are already held go to OnDestroyPooledObject.
        pool = new ObjectPool<GameObject>(
            CreatePooledObject,
            OnTakeFromPool,
            OnReturnToPool,
            OnDestroyPooledObject,
            collectionCheck: true,
            defaultCapacity,
            maxSize
        );
    }

    private void OnDestroy()
    {
        destroyed = true;
        pool = null;
    }

    private GameObject CreatePooledObject()
    {
        // "!this" is true once Unity has destroyed this component. In that case the instance gets
        // no parent, stays active and is never linked to the pool.
        if (destroyed || !this)
        {
            return Instantiate(prefab);
        }

        GameObject obj = Instantiate(prefab, transform);
        obj.SetActive(false);

        IPoolable poolable = obj.GetComponent<IPoolable>();

        if (poolable != null)
        {
            poolable.SetPool(this);
        }

        return obj;
    }

    private void OnTakeFromPool(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }
        obj.SetActive(true);
    }

    private void OnReturnToPool(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }

        if (destroyed || !this)
        {
            Destroy(obj);
            return;
        }

        // Passing false keeps the object's local position, rotation and scale, so its world pose
        // moves to match the new parent.
        obj.transform.SetParent(transform, false);
        obj.SetActive(false);
    }

    private void OnDestroyPooledObject(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }

        Destroy(obj);
    }

    public GameObject GetFromPool()
    {
        if (destroyed || pool == null || !this)
        {
            return Instantiate(prefab);
        }

        return pool.Get();
    }

    public void ReleaseToPool(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }

        if (destroyed || pool == null || !this)
        {
            Destroy(obj);
            return;
        }

        pool.Release(obj);
    }
}
