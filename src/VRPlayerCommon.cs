/*
 * Hides every enabled camera, every active canvas and every object carrying
 * BellaVanVRPlayerController, recording each object's own active flag so it can be restored later.
 * saveStates and restoreStates form a pair guarded by isStateSaved, and restore runs in the
 * reverse order of hiding. The class can also instantiate a player prefab from Resources and
 * destroy that instance again.
 */
using System.Collections;
using UnityEngine;

public class VRPlayerCommon {

    GameObject gameObjectInstance;

    /// <summary>
    /// Pairs an object with its activeSelf flag as it was before hiding.
    /// </summary>
    class GameObjectState {
        public GameObject gameObject;
        public bool active;

        public GameObjectState(GameObject _gameObject, bool _active) {
            gameObject = _gameObject;
            active = _active;
        }
    }
        
    ArrayList savedCameraState;
    ArrayList savedCanvasState;
    ArrayList savedBellaVanVRPlayerControllerState;

    /// <summary>
    /// Guards the pairing: a second save before a restore, or a restore without a save, does
    /// nothing.
    /// </summary>
    bool isStateSaved = false;

    public VRPlayerCommon() {
        savedCameraState = new ArrayList();
        savedCanvasState = new ArrayList();
        savedBellaVanVRPlayerControllerState = new ArrayList();
    }

    protected void saveStates() {

        if (isStateSaved) {
            return;
        }
        isStateSaved = true;

        hideAllCameras ();
        hideAllCanvases ();
        hideAllBellaVanVRPlayer();
    }

    protected void restoreStates() {

        if (!isStateSaved) {
            return;
        }
        isStateSaved = false;

        // Restores in the reverse order of hiding.
        restoreBellaVanVRPlayersState ();
        restoreCanvasesState ();
        restoreCamerasState ();

    }


    // firstly, hide all cameras
    void hideAllCameras() {
        // Camera.allCameras lists only enabled cameras, so cameras that were already off are not
        // recorded and stay off.
        Camera[] cameras = Camera.allCameras;
        for (int i = 0; i < cameras.Length; i++) {
            // activeSelf is stored rather than activeInHierarchy, so restoring puts back each
            // object's own flag.
            savedCameraState.Add(new GameObjectState(cameras[i].gameObject,cameras[i].gameObject.activeSelf));
            cameras[i].gameObject.SetActive(false);
        }
    }

    void restoreCamerasState() {
        for (int i = 0; i < savedCameraState.Count; i++) {
            GameObjectState gameObjectState = savedCameraState [i] as GameObjectState;
            // A destroyed object compares equal to null in Unity, so objects removed while hidden
            // are skipped.
            if (gameObjectState.gameObject != null) {
                gameObjectState.gameObject.SetActive (gameObjectState.active);
            }
        }
        // Clearing lets the next save start from an empty list.
        savedCameraState.Clear ();
    }

    void hideAllCanvases() {
        // FindObjectsOfType returns only active objects, so anything already inactive is left out
        // of the saved list.
        Canvas[] canvases = Object.FindObjectsOfType (typeof(Canvas)) as Canvas[];
        for (int i = 0; i < canvases.Length; i++) {
            savedCanvasState.Add(new GameObjectState(canvases[i].gameObject,canvases[i].gameObject.activeSelf));
            canvases[i].gameObject.SetActive(false);
        }
    }

    void restoreCanvasesState() {
        for (int i = 0; i < savedCanvasState.Count; i++) {
            GameObjectState gameObjectState = savedCanvasState [i] as GameObjectState;
            if (gameObjectState.gameObject != null) {
                gameObjectState.gameObject.SetActive (gameObjectState.active);
            }
        }
        savedCanvasState.Clear ();
    }

    void hideAllBellaVanVRPlayer() {
        BellaVanVRPlayerController[] bellavanVRPlayers = Object.FindObjectsOfType (typeof(BellaVanVRPlayerController)) as BellaVanVRPlayerController[];
        for (int i = 0; i < bellavanVRPlayers.Length; i++) {
			savedBellaVanVRPlayerControllerState.Add(new GameObjectState(bellavanVRPlayers[i].gameObject,bellavanVRPlayers[i].gameObject.activeSelf));
			bellavanVRPlayers[i].gameObject.SetActive(false);
		}
	}

    void restoreBellaVanVRPlayersState() {
        for (int i = 0; i < savedBellaVanVRPlayerControllerState.Count; i++) {
            GameObjectState gameObjectState = savedBellaVanVRPlayerControllerState [i] as GameObjectState;
            if (gameObjectState.gameObject != null) {
                gameObjectState.gameObject.SetActive (gameObjectState.active);
            }
        }
        savedBellaVanVRPlayerControllerState.Clear ();
    }

    protected BellaVanVRPlayerController createPrefab() {
        // Loads the prefab from a Resources folder and keeps the instance so destroyPrefab can
        // remove it; the component is looked up by its type name.
        gameObjectInstance = Object.Instantiate (Resources.Load ("BellaVanVRPlayerPrefab", typeof(GameObject))) as GameObject;

        return gameObjectInstance.GetComponent ("BellaVanVRPlayerController") as BellaVanVRPlayerController;
    }

    protected void destroyPrefab() {
        Object.Destroy (gameObjectInstance);
        gameObjectInstance = null;
    }
}
