/*
 * Tracks one downloaded model and the placeholder standing in for it. DownloadInventory runs the
 * download as a coroutine on the placeholder, feeding its progress bar. On success the asset
 * bundle's main asset is instantiated, tagged with the id, put on the active or passive layer and
 * parented to the placeholder, which is hidden. Translate and Rotate act only once the model
 * exists, and Remove destroys both objects.
 */
using UnityEngine;
using System;
using System.Collections;

[Serializable]
public class InventoryItem {
    public int id;
    public float currentRotation;
    public InventoryType type;
    public GameObject gameObject;
    public Placeholder placeholder;
	private Transform p_transform;
    /// <summary>
    /// Caches the model's transform on first use; stays null until gameObject is set.
    /// </summary>
    private Transform pTransform {
		get {
	        if ( p_transform == null && gameObject != null ) {
				p_transform = gameObject.transform;
	    	}
			return p_transform;
		}
	}
    public string url;
    public WebStatus status;
    public string error;

    public void DownloadInventory ( string url, Vector3 guiPositionOffset, int layer, int layerPassive ) {
        error = null;

        this.url = url;
        status = WebStatus.Downloading;
        placeholder.guiOffset = guiPositionOffset;
        placeholder.StartCoroutine(Download(layer, layerPassive));
    }

    /** Runs on the placeholder, whose bar follows the download **/
    private IEnumerator Download ( int layer, int layerPassive ) {
        // Progress is copied to the placeholder each frame, and the loop ends early once the
        // placeholder is gone.
        WWW www = new WWW(url);
        while ( !www.isDone ) {
            placeholder.progression = www.progress;
            yield return 1;
            if ( placeholder == null ) yield break; // removed while downloading
        }

        if ( www.error != null ) {
            status = WebStatus.Error;
            error = www.error;
            placeholder.DoError(id, "Download of " + url + " failed: " + error);
        } else {
            gameObject = UnityEngine.Object.Instantiate(www.assetBundle.mainAsset) as GameObject;
            status = WebStatus.Completed;
            PlaceFinalAsset(layer, layerPassive);
        }
    }

    protected void PlaceFinalAsset(int layerActive, int layerPassive) {
        /** make the program recognise it **/
        ObjectIDHolder holder = gameObject.AddComponent(typeof(ObjectIDHolder)) as ObjectIDHolder;
        holder.id = id;

        // Items whose InventoryAsset reports userCanMove false go on layerPassive; a missing
        // InventoryAsset is reported and the active layer is kept.
        int layer = layerActive;
        /**
         * Set the layer correctly
         * Because we also have some passive inventoryitems (see: type "text"),
         * we need to set them to another layer
         **/
        InventoryAsset asset = gameObject.GetComponent(typeof(InventoryAsset)) as InventoryAsset;
        if ( asset == null ) {
            VMBaseType.DoErrorStatic(gameObject, "Unable to find InventoryAsset component");
        } else {
            if ( !asset.userCanMove ) {
                layer = layerPassive;
            }
        }
            
        // GetComponentsInChildren includes the root's own transform, so the whole hierarchy gets
        // the layer.
        Transform[] transforms = gameObject.GetComponentsInChildren<Transform>();
        if ( transforms == null ) {
            Debug.LogError ("ERROR");
        } else {
            foreach  ( Component obj in transforms ) {
                obj.gameObject.layer = layer;
            }
        }

		gameObject.layer = layer;

		placeholder.renderer.enabled = false;
		placeholder.collider.enabled = false;
		placeholder.enabled = false;

        // The model takes the placeholder's world position before parenting, then its local
        // rotation is set to 270 degrees about x.
        gameObject.transform.position = placeholder.transform.position;
        gameObject.transform.parent = placeholder.transform;
        gameObject.transform.localEulerAngles = new Vector3(270, 0, 0);
    }

    /// <summary>
    /// Calls made before the download finishes are ignored, because gameObject is still null.
    /// </summary>
    public void Translate(Vector3 translation, Space relativeTo) {
        if ( gameObject != null ) {
            pTransform.Translate(translation, relativeTo);
        }
    }

    public void Rotate(Vector3 axis, float angle, Space relativeTo) {
        if ( gameObject != null ) {
            pTransform.Rotate(axis, angle, relativeTo);
        }
    }

    public void Remove() {
        if ( gameObject != null ) {
            UnityEngine.Object.Destroy(gameObject);
            gameObject = null;
        }
        if ( placeholder != null ) {
            GameObject.Destroy (placeholder.gameObject);
            placeholder = null;
        }
    }
}
