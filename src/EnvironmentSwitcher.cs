/*
 * Loads every GameObject under a Resources path as a unit model, fills a dropdown with a short
 * name for each, and keeps one unit instance and one background instance alive under their spot
 * transforms. Start loads the list, creates any missing spots and spawns the first pair. After
 * that, Update reads the keyboard each frame. Arrow keys cycle units and backgrounds with
 * wrap-around, WASDQE move or rotate either the unit spot or the camera, and L toggles a light
 * under the camera. Indexes, the prefab array and the dropdown options stay aligned by position.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Switch prefab models for Anti-aliasing checking
/// </summary>

public class EnvironmentSwitcher : MonoBehaviour {

    [SerializeField]
    [Header("Prefab properties")]
    private string unitPrefabPath = "bundles/creatures";
    /// <summary>
    /// Filled by LoadPrefabs in load order, and the dropdown options are added in the same order,
    /// so an index means the same unit in both.
    /// </summary>
    private GameObject[] unitPrefabs;
    [SerializeField]
    private Transform unitPrefabSpot;
    private int currentUnitId = 0;
    private GameObject currentUnitPrefab;

    [Header("Environment properties")]
    [SerializeField]
    private Transform currentCamera;
    [SerializeField]
    private GameObject[] backgroundPrefabs;
    [SerializeField]
    private Transform backgroundPrefabSpot;
    private int currentBackgroundId = 0;
    private GameObject currentBackgroundPrefab;
    private Light cameraLight;

    [Header("Menu properties")]
    [SerializeField]
    private Dropdown unitsList;

    private void LoadPrefabs () {
        object[] listOfPrefabs = Resources.LoadAll(unitPrefabPath,typeof(GameObject));
        unitPrefabs = new GameObject[listOfPrefabs.Length];
        for (int i = 0; i < listOfPrefabs.Length; i++) {
            unitPrefabs[i] = (GameObject)listOfPrefabs[i];
        }
        if (unitsList != null) {
            unitsList.ClearOptions();
            foreach (var point in unitPrefabs) {
                // The greedy pattern runs from the first underscore to the last one before any
                // whitespace, and both underscores are then trimmed: army_heavy_knight_prefab
                // gives _heavy_knight_, then heavy_knight.
                string pattern = @"_\S*\_";
                Regex regex = new Regex(pattern);
                string name = regex.Match(point.name).Value;
                name = name.Remove(0, 1);
                name = name.Remove(name.Length - 1, 1);

                Dropdown.OptionData data = new Dropdown.OptionData(name);
                unitsList.options.Add(data);
            }
        }
    }

    private void InitializeUnitPrefab () {
        // Replaces the previous instance; the new one is parented to the spot, so moving or
        // rotating unitPrefabSpot carries the model with it.
        Destroy(currentUnitPrefab);
        currentUnitPrefab = Instantiate(unitPrefabs[currentUnitId], unitPrefabSpot.position, unitPrefabSpot.rotation) as GameObject;
        currentUnitPrefab.transform.parent = unitPrefabSpot;
        unitsList.value = currentUnitId;
        unitsList.Select();
    }

    private void InitializeBackgroundPrefab () {
        Destroy(currentBackgroundPrefab);
        currentBackgroundPrefab = Instantiate(backgroundPrefabs[currentBackgroundId], backgroundPrefabSpot.position, backgroundPrefabSpot.rotation) as GameObject;
        currentBackgroundPrefab.transform.parent = backgroundPrefabSpot;
    }

    public void ChooseInList () {
        // Rebuilds the full asset name from the displayed short name, for example knight becomes
        // army_knight_prefab.
        ChoosePrefab(string.Concat("army_", unitsList.options[unitsList.value].text, "_prefab"));
    }

    /// <summary>
    /// Instantiate prefab by name
    /// </summary>
    /// <param name="name">Prefab name</param>
    public void ChoosePrefab (string name) {
        // Scans all entries, so each asset with exactly that name is instantiated in turn and the
        // last one stays; an unknown name changes nothing.
        for (int i = 0; i < unitPrefabs.Length; i++) {
            if (unitPrefabs[i].name == name) {
                ChoosePrefab(i);
            }
        }
    }

    /// <summary>
    /// Instantiate prefab by ID
    /// </summary>
    /// <param name="id">Prefab ID</param>
    public void ChoosePrefab (int id) {
        // Out-of-range ids, and any id when the list is empty, are ignored and the current unit
        // stays.
        if (id >= 0 && id < unitPrefabs.Length && unitPrefabs.Length != 0) {
            currentUnitId = id;
            InitializeUnitPrefab();
        }
    }
	
    public void NextUnitPrefab () {
        if (unitPrefabs.Length == 0) {
            return;
        }
        // Compares the old index before the increment: with 3 units, id 2 satisfies 2 >= 2 and
        // wraps to 0, while id 0 just becomes 1.
        if (currentUnitId++ >= unitPrefabs.Length - 1) {
            currentUnitId = 0;
        }
        Debug.Log(currentUnitId);
        InitializeUnitPrefab();
    }

    public void PreviousUnitPrefab () {
        if (unitPrefabs.Length == 0) {
            return;
        }
        // Mirrors the forward case: id 0 passes 0 <= 0, briefly becomes -1, and is then set to the
        // last index.
        if (currentUnitId-- <= 0) {
            currentUnitId = unitPrefabs.Length - 1;
        }
        InitializeUnitPrefab();
    }

    public void NextBackgroundPrefab () {
        if (backgroundPrefabs.Length == 0) {
            return;
        }
        if (currentBackgroundId++ >= backgroundPrefabs.Length - 1) {
            currentBackgroundId = 0;
        }
        Debug.Log(currentUnitId);
        InitializeBackgroundPrefab();
    }

    public void PreviousBackgroundPrefab () {
        if (backgroundPrefabs.Length == 0) {
            return;
        }
        if (currentBackgroundId-- <= 0) {
            currentBackgroundId = backgroundPrefabs.Length - 1;
        }
        InitializeBackgroundPrefab();
    }

    private void PrefabSwitch () {
        if (Input.GetKeyDown(KeyCode.RightArrow)) {
            NextUnitPrefab();
        }
        if (Input.GetKeyDown(KeyCode.LeftArrow)) {
            PreviousUnitPrefab();
        }
        if (Input.GetKeyDown(KeyCode.UpArrow)) {
            NextBackgroundPrefab();
        }
        if (Input.GetKeyDown(KeyCode.DownArrow)) {
            PreviousBackgroundPrefab();
        }
    }
  
    private bool switchMovement;

    private void PrefabMovement () {
        // Returns before Space is read as well, so the mode cannot be toggled until a unit exists.
        if (currentUnitPrefab == null) {
            return;
        }
        float turnVector = 0;
        float upVector = 0;
        float forwardVector = 0;

        if (Input.GetKey(KeyCode.W)) {
            upVector += 1;
        }
        if (Input.GetKey(KeyCode.A)) {
            turnVector -= 1;
        }
        if (Input.GetKey(KeyCode.S)) {
            upVector -= 1;
        }
        if (Input.GetKey(KeyCode.D)) {
            turnVector += 1;
        }
        if (Input.GetKey(KeyCode.Q)) {
            forwardVector -= 1;
        }
        if (Input.GetKey(KeyCode.E)) {
            forwardVector += 1;
        }
        if (Input.GetKeyDown(KeyCode.Space)) {
            switchMovement = !switchMovement;
        }

        // Space-toggled mode picks the camera (true) or the unit spot (false); Left Shift turns
        // W/S and A/D into rotation at 150 degrees per second, otherwise all three axes move 1
        // unit per second. The spot yaws opposite to the camera.
        if (switchMovement) {
            if (Input.GetKey(KeyCode.LeftShift)) {
                currentCamera.eulerAngles += new Vector3(-upVector, turnVector, 0) * Time.deltaTime * 150f;
            } else {
                currentCamera.position += new Vector3(turnVector, upVector, forwardVector) * Time.deltaTime * 1f;
            }
        } else if (Input.GetKey(KeyCode.LeftShift)) {
            unitPrefabSpot.eulerAngles += new Vector3(-upVector, -turnVector, 0) * Time.deltaTime * 150f;
        } else {
            unitPrefabSpot.position += new Vector3(turnVector, upVector, forwardVector) * Time.deltaTime * 1f;
        }
    }

    private void Inputs () {
        PrefabSwitch();
        PrefabMovement();
        if (Input.GetKeyDown(KeyCode.L)) {
            if (cameraLight) {
                cameraLight.enabled = !cameraLight.enabled;
            }
        }
    }
	
	void Start () {
        LoadPrefabs();
        // With no units nothing else is set up: no spots, no background and no light lookup.
        if (unitPrefabs.Length == 0) {
            return;
        }
        if (backgroundPrefabSpot == null) {
            GameObject d = new GameObject();
            d.name = "Background spot";
            // A missing background spot is placed 10 units along world forward from this object.
            d.transform.position = transform.position + Vector3.forward * 10;
            backgroundPrefabSpot = d.transform;
        }
        if (unitPrefabSpot == null) {
            GameObject d = new GameObject();
            d.name = "Unit spot";
            // The unit spot goes halfway to the background spot, 5 units forward with the default,
            // and is turned 180 degrees to face back toward this object.
            d.transform.position = transform.position + Vector3.forward * Vector3.Distance (transform.position, backgroundPrefabSpot.position) / 2;
            d.transform.eulerAngles = new Vector3(0, 180, 0);
            unitPrefabSpot = d.transform;
        }
        InitializeBackgroundPrefab();
        InitializeUnitPrefab();
        cameraLight = currentCamera.GetComponentInChildren<Light>();
    }
	
	void Update () {
        Inputs();
	}
}
