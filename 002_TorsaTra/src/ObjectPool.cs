/*
 * Reuses GameObjects made from one prefab under a fixed parent. Objects are created inactive.
 * GetObject activates a queued object, or instantiates a new one when the queue is empty, and
 * ReturnObject deactivates and re-queues it. The pool never destroys anything and does not track
 * which objects are handed out.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPool
{
    private readonly GameObject prefab;
    private readonly Transform parentTransform;
    private readonly Queue<GameObject> pool = new Queue<GameObject>();

    // Constructor สำหรับรับ prefab, parent, และจำนวนเริ่มต้นที่ต้องการสร้าง
    public ObjectPool(GameObject prefab, Transform parentTransform, int initialSize)
    {
        this.prefab = prefab;
        this.parentTransform = parentTransform;

        // สร้างวัตถุเริ่มต้นใน pool
        for (int i = 0; i < initialSize; i++)
        {
            GameObject obj = CreateNewObject();
            pool.Enqueue(obj);
        }
    }

    // ฟังก์ชันสำหรับดึงวัตถุออกจาก pool
    public GameObject GetObject()
    {
        if (pool.Count > 0)
        {
            GameObject obj = pool.Dequeue();
            obj.SetActive(true);
            return obj;
        }
        else
        {
            // ถ้าไม่มีอ็อบเจ็กต์ใน pool ให้สร้างใหม่
            return CreateNewObject();
        }
    }

    // ฟังก์ชันสำหรับคืนวัตถุเข้าไปใน pool
    public void ReturnObject(GameObject obj)
    {
        obj.SetActive(false);
        // Returned objects go to the back of the queue, so the object waiting longest is handed
        // out first.
        pool.Enqueue(obj);
    }

    private GameObject CreateNewObject()
    {
        GameObject obj = Object.Instantiate(prefab, parentTransform);
        obj.SetActive(false);
        return obj;
    }
}
