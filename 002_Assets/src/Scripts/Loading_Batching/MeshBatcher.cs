/*
 * Defers static batching until a LateUpdate after Batch is called, then combines the MeshFilter
 * objects that GameObjectUtils reports under objects tagged BatchOnStartup, using one named object
 * as the batching root.
 */
using UnityEngine;
using System.Collections.Generic;

public class MeshBatcher : MonoBehaviour 
{
    //-----------------------------------------------------------------------
    // Methods
    //-----------------------------------------------------------------------
    
    void Start() 
    {
    }
    
    void LateUpdate()
    {
        // Batch sets the counter to 1, so the next LateUpdate drops it to 0 and runs DoBatch once;
        // repeated Batch calls before then still batch only once.
        if( m_doBatch > 0 )
        {
            --m_doBatch;
            if( m_doBatch <= 0 )
            {
                DoBatch();
            }
        }
    }

    public void Batch()
    {
        m_doBatch = 1;
    }
    
    void DoBatch()
    {
        List<GameObject> batchedObjects = new List<GameObject>();
        
        GameObject[] allObjects = GameObject.FindGameObjectsWithTag( "BatchOnStartup" );
        for( int i=0; i<allObjects.Length; ++i )
        {
            MeshFilter[] allMeshes = GameObjectUtils.GetComponentsInChildren<MeshFilter>(allObjects[i]);
            for( int j=0; j<allMeshes.Length; ++j )
            {
                batchedObjects.Add( allMeshes[j].gameObject );
            }
        }
        
        GameObject[] meshList = new GameObject[batchedObjects.Count];
        for( int i=0; i<batchedObjects.Count; ++i )
        {
            meshList[i] = batchedObjects[i];
        }

        // Create
        GameObject go = GameObject.Find( "Startup Batch Object" );
        if( go == null )
        {            
            go = new GameObject( "Startup Batch Object" );
        }
        StaticBatchingUtility.Combine(meshList, go);
    }

    //-----------------------------------------------------------------------
    // Members
    //-----------------------------------------------------------------------

    private int m_doBatch = 0;
}
