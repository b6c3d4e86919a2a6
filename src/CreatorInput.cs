/*
 * Turns the editor's keyboard and mouse input into map edits each frame: placing the active prefab
 * over a dragged rectangle, deleting with Ctrl held, copying the top object's prefab, rotating,
 * picking a link target cell, opening the inspector on right click, and starting a test play.
 * Update works as a priority chain. Escape closes one panel and ends the frame, an open prefab
 * library or a right click that hides the inspector also ends it, and a pointer over UI stops
 * everything else. The left-button press cell stored in LeftCursorCoordinates_OnDown is paired
 * with the current cursor cell to form the selection rectangle on hold and release.
 */
using System.Collections.Generic;
using UnityEngine;

public class CreatorInput : SingletonMonoBehaviour<CreatorInput>
{
	public Transform RightClickIndicatorRoot;
	public GameObject[] AssistantTooltipDisplayers;

	[Header("Debug")]
	public Vector2Int LeftCursorCoordinates_OnDown;
	public Vector2Int RightCursorCoordinates_OnDown;

	/// <summary>
	/// Set when a right press hides the inspector and cleared on the next right release, so that
	/// release does not reopen the inspector it just closed.
	/// </summary>
	private bool consumeRightClickRelease;

	public UnityEngine.InputSystem.Keyboard KeyboardInput
	{
		get { return UnityEngine.InputSystem.Keyboard.current; }
	}

	public UnityEngine.InputSystem.Mouse MouseInput
	{
		get { return UnityEngine.InputSystem.Mouse.current; }
	}

	private void Update()
	{
		// Read before the flag is cleared below, so the release that clears it still counts as
		// consumed when the right-click inspector check runs later this frame.
		bool rightReleaseConsumed = consumeRightClickRelease && Input.GetMouseButtonUp(1);
		if (Input.GetMouseButtonUp(1))
			consumeRightClickRelease = false;
		//======================================================================================
		//GLOBAL MENU
		//======================================================================================
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// Each press closes only the first visible panel in this order; with both options and
			// the prefab library open, one press hides options only. The global menu toggles only
			// when nothing else is open, and the return skips all other input for the frame.
			if (OptionsManager.Instance.IsVisible())
				OptionsManager.Instance.Hide();
			else if (UICreatorHelpScreen.Instance.IsVisible())
				UICreatorHelpScreen.Instance.Hide(true);
			else if (UIGlobalMessageBox.Instance.IsVisible())
				UIGlobalMessageBox.Instance.Hide(true);
			else if (UIPropertiesManager.Instance.IsVisible())
				UIPropertiesManager.Instance.Hide();
			else if (UIPropertiesManager.Instance.SelectTargetModeEnabled)
				UIPropertiesManager.Instance.DisableSelectTargetModeAndShow();
			else if (UIPrefabLibrary.Instance.IsVisible())
				UIPrefabLibrary.Instance.Hide();
			else if (UIGlobalMenu.Instance.RootScreen.activeSelf)
				UIGlobalMenu.Instance.Hide(true);
			else
				UIGlobalMenu.Instance.Show(true);
			return;
		}
		else //UI that blocks input
		{
			//======================================================================================
			//TILE PLACEMENT UI
			//======================================================================================
			if (UIPrefabLibrary.Instance.UIRoot.activeInHierarchy)
			{
				// While the library is open all other input is ignored, and the return also stops
				// the same Tab press from reaching the library Show check further down.
				if (KeyboardInput.tabKey.wasPressedThisFrame)
					UIPrefabLibrary.Instance.Hide();
				return;
			}
			else if (Input.GetMouseButtonDown(1) && UIPropertiesManager.Instance.IsVisible())
			{
				UIPropertiesManager.Instance.Hide();
				// Without this flag, the release of this same click would pass the inspector
				// check, since the inspector is now hidden, and open it again.
				consumeRightClickRelease = true;
				return;
			}
			else if (!Helper.IsMouseOverUI())
			{
				//======================================================================================
				//TELEPORTATION MODE
				//======================================================================================
				if (UIPropertiesManager.Instance.SelectTargetModeEnabled)
				{
					//Hide the cursor and helper cells
					if (CreatorCursor.Instance.CursorPrefabInstance)
						CreatorCursor.Instance.SelectPrefab(null);
					// A size of one lights only the cell under the cursor, marking the link
					// target.
					ShowHelperCellsBasedOnPrefabSize(Vector2Int.one);

					if (Input.GetMouseButtonUp(0))
					{
						Vector2Int cursorGridPos = CreatorCursor.Instance.CursorPosition;
						// A click off the board plays the error sound and leaves target mode on,
						// so the user can click again.
						if (Map.Instance.IsWithinBoardSize(cursorGridPos))
						{
							// Writes the link on the selected object and, for stairs and secret
							// doors, the link back from the target.
							AssignLinkPositionProperties(cursorGridPos);

							//show the inspector again
							UIPropertiesManager.Instance.DisableSelectTargetModeAndShow();

							Creator.Instance.MarkSaveAsChanged();
							// Clears the target cell lit above, since select-target mode is now
							// off.
							CreatorGridHelper.Instance.DisableAllCells();
						}
						else
						{
							AudioManager.Instance.PlaySfx(AudioFiles.Instance.UIErrorClip);
						}
					}
				}
				//======================================================================================
				//TILE PLACEMENT
				//======================================================================================
				else if (Input.GetMouseButtonDown(0))
				{
					// Anchor corner of the rectangle; hold, release and CreateObjectsInArea all
					// read it together with the current cursor cell.
					LeftCursorCoordinates_OnDown = CreatorCursor.Instance.CursorPosition;
				}
				else if (Input.GetMouseButton(0))
				{
					// Redrawn every frame while held, e.g. anchor (2,3) and cursor (4,3) light
					// (2,3), (3,3) and (4,3).
					CreatorGridHelper.Instance.DisableAllCells();
					List<Vector2Int> allSelectedCells = GetAllSelectedCells();
					foreach (Vector2Int cell in allSelectedCells)
						CreatorGridHelper.Instance.EnableCellAt(cell);
				}
				else if (Input.GetMouseButtonUp(0))
				{
					CreatorGridHelper.Instance.DisableAllCells();

					//delete
					if (KeyboardInput.leftCtrlKey.isPressed)
					{
						// One cell removes only the last object in its list; a larger rectangle
						// removes every object in every cell. The save is marked changed even when
						// nothing was there.
						List<Vector2Int> allSelectedCells = GetAllSelectedCells();

						if (allSelectedCells.Count == 1)
						{
							DestroyLastAddedObjectAt(allSelectedCells[0]);
						}
						else
						{
							foreach (Vector2Int cell in allSelectedCells)
							{
								DestroyAllObjectsAt(cell);
							}
						}
						Creator.Instance.MarkSaveAsChanged();
					}
					//add
					else if (CreatorCursor.Instance.ActivePrefab != null)
					{
						// The save is marked changed only when at least one object was placed.
						bool createdObjects = CreateObjectsInArea();
						if (createdObjects)
						{
							Creator.Instance.MarkSaveAsChanged();
						}
					}
				}
				//just moving
				else if (!Input.GetMouseButton(0) && !Input.GetMouseButtonUp(0) && CreatorCursor.Instance.ActivePrefab != null)
				{
					// Previews the footprint of the active prefab from the cursor cell while no
					// button is in use.
					Vector2Int prefabSize = GetSizeFromPrefabInstance();

					//Show the helper cells
					ShowHelperCellsBasedOnPrefabSize(prefabSize);
				}


				//======================================================================================
				//TILE PLACEMENT ROTATE
				//======================================================================================
				if (Input.GetKeyDown(KeyCode.R))
				{
					// Rotation is kept on the cursor and read through CursorPrefabInstanceRotation
					// when objects are spawned.
					CreatorCursor.Instance.NextRotation();
				}


				//======================================================================================
				//COPY
				//======================================================================================
				if (Input.GetKeyDown(KeyCode.C))
				{
					// The last entry at the cursor cell is taken as the topmost, matching
					// single-cell delete; its asset id selects the same prefab for placing.
					List<MapObject> objects = Map.Instance.MapAreaRef.TilesAt(CreatorCursor.Instance.CursorPosition);
					if (objects.Count > 0)
					{
						MapObject selectedObject = objects[^1];
						GlobalAssetId assetId = selectedObject.GetComponentInChildren<GlobalAssetId>();
						GameObject prefab = UIPrefabLibrary.Instance.FindPrefabByAssetId(assetId.Id);
						CreatorCursor.Instance.SelectPrefab(prefab);
					}
				}
			}
			else
			{
				// With the pointer over UI the frame ends here, so the indicator, inspector, Tab
				// and F1 are not handled.
				return;
			}
		}

		//======================================================================================
		//RIGHT CLICK INDICATOR
		//======================================================================================
		if (Creator.Instance.LoadRoutineIsFinished)
		{
			// The objects under the cursor feed both the indicator and the tooltips, and only once
			// the level has finished loading.
			List<MapObject> objects = Map.Instance.MapAreaRef.TilesAt(CreatorCursor.Instance.CursorPosition);
			HandleRightClickIndicator(objects);

			//======================================================================================
			//NPC ASSISTANT TOOLTIPS
			//======================================================================================
			HandleAssistantTooltips(objects);
		}


		//======================================================================================
		//RIGHT CLICK INSPECTOR
		//======================================================================================
		if (Input.GetMouseButtonUp(1) && CreatorCursor.Instance.IsOverTile && !CameraManagement.Instance.WasScrolling
			&& !UIPropertiesManager.Instance.IsVisible() && !UIPrefabLibrary.Instance.IsVisible() && !rightReleaseConsumed)
		{
			// Opens on release rather than press, and not after a scroll drag, so right-dragging
			// to move the camera does not open it. Properties from every object in the cell are
			// passed on; a cell with none plays the error sound.
			List<MapObject> objects = Map.Instance.MapAreaRef.TilesAt(CreatorCursor.Instance.CursorPosition);
			//map object
			if (objects.Count > 0)
			{
				//get a list of the map properties
				List<MapObjectProperties> properties = new List<MapObjectProperties>();
				foreach (MapObject o in objects)
				{
					MapObjectProperties p = o.GetComponentInChildren<MapObjectProperties>();
					if (p)
						properties.Add(p);
				}

				if (properties.Count > 0)
				{
					UIPropertiesManager.Instance.ShowFirst(properties);
				}
				else
				{
					AudioManager.Instance.PlaySfx(AudioFiles.Instance.UIErrorClip);
				}
			}
			//nothing there
			else
			{
				AudioManager.Instance.PlaySfx(AudioFiles.Instance.UIErrorClip);
			}
		}

		//======================================================================================
		//PREFAB LIBRARY
		//======================================================================================
		if (KeyboardInput.tabKey.wasPressedThisFrame && !UIPropertiesManager.Instance.IsVisible() && !UIPropertiesManager.Instance.SelectTargetModeEnabled)
		{
			// Tab opens the library only when neither the inspector nor target mode is active.
			UIPrefabLibrary.Instance.Show();
		}

		//======================================================================================
		//QUICK TEST
		//======================================================================================
		if (KeyboardInput.f1Key.wasPressedThisFrame)
		{
			OnTestLevel();
			// Turning the component off stops Update, so no editor input is handled while the test
			// scene loads.
			enabled = false;
		}
	}

	//should we show a bubble above the creator object
	void HandleAssistantTooltips(List<MapObject> objects)
	{
		//hide all currently displayed tooltips
		var availableDisplayers = new Queue<GameObject>();
		// Every displayer is hidden and requeued each frame, so a bubble stays up only while it is
		// shown again each frame; only the first object with a tooltip is considered.
		HideAllTooltipDisplayers(availableDisplayers);

		//find a valid tooltip-able first object in the currently chosen objects
		CreatorAssistantTooltip tooltip = null;
		MapObjectProperties properties = null;
		MapObject targetObject = null;

		//find a tooltip-able object in our list of items
		foreach (MapObject o in objects)
		{
			tooltip = o.GetComponentInChildren<CreatorAssistantTooltip>();
			if (tooltip)
			{
				targetObject = o;
				properties = o.GetComponentInChildren<MapObjectProperties>();
				break;
			}
		}

		//validate
		if (CanShowTooltip(tooltip, properties))
		{
			//show
			ShowAssistantTooltip(tooltip, targetObject, availableDisplayers);
		}
	}

	/// <summary>
	/// No bubble without a tooltip, when the object already has stored properties, or when the
	/// object is a bookcase sharing its cell with a secret door.
	/// </summary>
	bool CanShowTooltip(CreatorAssistantTooltip tooltip, MapObjectProperties properties)
	{
		if (tooltip == null)
			return false;

		//if we already have properties assigned, dont show since we can open the inspector already for editing
		if (properties && properties.MyData.Properties.Count > 0)
			return false;

		//find out if a secret door is hidden at this location. If so, dont show a bubble
		Bookcase bookcase = tooltip.GetComponent<Bookcase>();
		if (bookcase && Map.Instance.MapAreaRef.TileAt<SecretDoor>(bookcase.GetComponent<MapObject>().GridPosition, false) != null)
			return false;

		return true;
	}

	void ShowAssistantTooltip(CreatorAssistantTooltip tooltip, MapObject mapObject, Queue<GameObject> displayers)
	{
		// Nothing is shown when the queue has no free displayer.
		if (displayers.Count == 0)
			return;

		//calculate bounds manually (so that inactive sprites are not considered)
		Vector2Int gridPos_1 = mapObject.GridPosition;
		// Far corner of the footprint, position plus size minus one: position (4,2) with size
		// (2,3) gives (5,4). Halfway between the render points of the two corner cells is the
		// centre of the object.
		Vector2Int gridPos_2 = gridPos_1 + (Vector2Int.one * -1) + mapObject.Size;
		Vector2 pos_1 = Queries.GetRenderCoordinatesFromGridCell(gridPos_1);
		Vector2 pos_2 = Queries.GetRenderCoordinatesFromGridCell(gridPos_2);
		Vector2 middlePos = (pos_1 + pos_2) / 2;

		Bounds localBounds = new Bounds();
		SpriteRenderer[] spritesInMapObject = mapObject.GetComponentsInChildren<SpriteRenderer>();
		foreach (SpriteRenderer sr in spritesInMapObject)
		{
			// The first renderer replaces the empty default box so the zero-size box at the origin
			// is never merged in; later ones are encapsulated.
			if (localBounds.size == Vector3.zero)
			{
				localBounds = sr.bounds;
			}
			else
			{
				localBounds.Encapsulate(sr.bounds);
			}
		}

		//get an element
		GameObject elementGO = displayers.Dequeue();

		//setup position and show
		elementGO.transform.position = middlePos + Vector2.up * localBounds.extents.y * 0.8f; //since the pivot is the middle, the extents.y show us the position to lift it by, but we want to put it slightly lower
		elementGO.SetActive(true);

		//update text and background size
		var localizedTooltip = elementGO.GetComponentInChildren<TMPro.TMP_Text>();
		// Text and font are set before UpdateBackgroundSize runs, so the background is sized for
		// the new text.
		localizedTooltip.text = tooltip.CachedLocalizedTooltip;
		localizedTooltip.font = LocalizationController.Instance.GetFontForCurrentLanguage(FontType.Primary);

		var scaler = elementGO.GetComponentInChildren<TextBackgroundScaler>();
		scaler.UpdateBackgroundSize();
	}

	/// <summary>
	/// Fills the queue in the order of AssistantTooltipDisplayers, so the first array entry is used
	/// first.
	/// </summary>
	void HideAllTooltipDisplayers(Queue<GameObject> displayers)
	{
		foreach (GameObject displayer in AssistantTooltipDisplayers)
		{
			displayer.gameObject.SetActive(false);
			displayers.Enqueue(displayer);
		}
	}

	void HandleRightClickIndicator(List<MapObject> objects)
	{
		//get alpha
		SpriteRenderer indicator = RightClickIndicatorRoot.GetComponentInChildren<SpriteRenderer>();
		// Target alpha starts at zero; it becomes one only when an object with properties is under
		// the cursor.
		Color c = indicator.color;
		c.a = 0;

		MapObject inspectableObject = null;
		foreach (MapObject o in objects)
		{
			if (o.GetComponentInChildren<MapObjectProperties>())
			{
				inspectableObject = o;
				break;
			}
		}

		if (inspectableObject)
		{
			c.a = 1;

			//position above the object
			Vector2Int gridPosition = inspectableObject.GridPosition;
			// Moves to the top row of the object: position (3,5) with height 2 gives row 6.
			gridPosition.y += inspectableObject.Size.y - 1; //y is up and down, so offset by height
			Vector2 renderPosition = Queries.GetRenderCoordinatesFromGridCell(gridPosition);
			renderPosition += Vector2.down * 2.8f * 0.8f; //make  it tip below the scaling line
			// The alpha below eases toward the target by deltaTime times ten each frame, about a
			// sixth of the gap at 60 frames per second; with nothing inspectable the indicator
			// stays in place and fades out.
			RightClickIndicatorRoot.position = renderPosition;
		}

		//lerp alpha
		indicator.color = Color.Lerp(indicator.color, c, Time.deltaTime * 10);
	}

	void AssignLinkPositionProperties(Vector2Int cursorGridPos)
	{
		//assign
		MapData.LinkedPositionData data = new MapData.LinkedPositionData();
		// The data holds bytes, so coordinates and floor index must fit 0 to 255.
		data.X = (byte)cursorGridPos.x;
		data.Y = (byte)cursorGridPos.y;
		data.Floor = (byte)Map.Instance.ActiveMapAreaIndex;

		//do the assigning
		MapObjectProperties objectProperties = UIPropertiesManager.Instance.SelectedMapObject;
		// The selected object's link points at the clicked cell on the currently active floor.
		objectProperties.AddOrUpdateProperty_Position(MapData.StoredPropertyId.TileLink0_Position, data);

		//determine bidirectional behaviour
		AssetId selectedId = objectProperties.GetComponent<GlobalAssetId>().Id;
		// Stairs and secret doors link both ways: the first object at the target cell with the
		// same asset id gets a link back to the selected object.
		if (selectedId.Id == PrefabLibrary.StairsId.Id || selectedId.Id == PrefabLibrary.SecretDoorId.Id)
		{
			MapObjectProperties otherProperties = null;
			List<MapObject> mapObjects = Map.Instance.MapAreaRef.TilesAt(cursorGridPos);
			for (int i = 0; i < mapObjects.Count; i++)
			{
				GlobalAssetId assetId = mapObjects[i].GetComponentInChildren<GlobalAssetId>();
				if (assetId && assetId.Id == selectedId)
				{
					otherProperties = mapObjects[i].GetComponent<MapObjectProperties>();
					break;
				}
			}

			if (otherProperties)
			{
				MapObject targetObject = objectProperties.GetComponent<MapObject>();
				data = new MapData.LinkedPositionData();
				data.X = (byte)targetObject.GridPosition.x;
				data.Y = (byte)targetObject.GridPosition.y;
				// The floor recorded by the inspector, not the active floor, because the back link
				// points to where the selected object sits.
				data.Floor = (byte)UIPropertiesManager.Instance.FloorIndexOnEnable;
				otherProperties.AddOrUpdateProperty_Position(MapData.StoredPropertyId.TileLink0_Position, data);
			}
		}
	}

	bool CreateObjectsInArea()
	{
		bool anyPlaced = false;

		// With the cursor hidden nothing is placed; the error sound plays and false is returned.
		if (!CreatorCursor.Instance.CursorRoot.activeSelf)
		{
			AudioManager.Instance.PlaySfx(AudioFiles.Instance.UIErrorClip);
			return false;
		}

		Vector2Int cursorPos = CreatorCursor.Instance.CursorPosition;
		int minX = Mathf.Min(cursorPos.x, LeftCursorCoordinates_OnDown.x);
		int maxX = Mathf.Max(cursorPos.x, LeftCursorCoordinates_OnDown.x);
		int minY = Mathf.Min(cursorPos.y, LeftCursorCoordinates_OnDown.y);
		int maxY = Mathf.Max(cursorPos.y, LeftCursorCoordinates_OnDown.y);

		Vector2Int prefabSize = GetSizeFromPrefabInstance();

		// Steps by prefab size so multi-cell objects tile without overlap: x from 0 to 4 with
		// width 2 tries 0, 2 and 4, and each candidate must still pass IsValidPosition.
		for (int x = minX; x <= maxX; x += prefabSize.x)
		{
			for (int y = minY; y <= maxY; y += prefabSize.y)
			{
				if (IsValidPosition(new Vector2Int(x, y), prefabSize, CreatorCursor.Instance.ActivePrefab))
				{
					//spawn the gameObject at the correct grid position
					GameObject go = Map.Instance.MapAreaRef.Spawn(
						CreatorCursor.Instance.ActivePrefab, x, y);

					//check for multi-grid
					MapObjectRotation rot = go.GetComponent<MapObjectRotation>();
					// Rotation goes through MapObjectRotation when present, otherwise through
					// CreaturePresentation; objects with neither keep their default facing.
					if (rot != null)
					{
						rot.ActivateRotation(CreatorCursor.Instance.CursorPrefabInstanceRotation, false);
					}
					else
					{
						CreaturePresentation characterPresentation = go.GetComponent<CreaturePresentation>();
						if (characterPresentation != null)
						{
							characterPresentation.RotateByIndex(CreatorCursor.Instance.CursorPrefabInstanceRotation);
						}
					}

					//map it
					Map.Instance.MapAreaRef.InsertMapObject(go.GetComponent<MapObject>());

					anyPlaced = true;
				}
			}
		}

		// The accept sound plays once for the whole area, the error sound when no candidate was
		// valid.
		if (anyPlaced)
		{
			AudioManager.Instance.PlaySfx(AudioFiles.Instance.UISelectAcceptClip);
		}
		else
		{
			AudioManager.Instance.PlaySfx(AudioFiles.Instance.UIErrorClip);
		}

		return anyPlaced;
	}

	/// <summary>
	/// The full footprint must fit the board, but only the anchor cell is searched for an object
	/// with the same asset id.
	/// </summary>
	bool IsValidPosition(Vector2Int gridPos, Vector2Int size, GameObject prefab)
	{
		//check we don't go out of the board bounds
		if (!Map.Instance.IsWithinBoardSize(gridPos, size))
			return false;

		//check we don't build on top of an existing object with the same Global Id
		AssetId assetId = prefab.GetComponent<GlobalAssetId>().Id;
		List<MapObject> existingTilesAtPos = Map.Instance.MapAreaRef.TilesAt(gridPos);
		if (existingTilesAtPos.Count > 0)
		{
			foreach (MapObject o in existingTilesAtPos)
			{
				GlobalAssetId id = o.GetComponentInChildren<GlobalAssetId>();
				if (id.Id.Id == assetId.Id)
					return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Select the cells to show based on what prefab is selected
	/// </summary>
	void ShowHelperCellsBasedOnPrefabSize(Vector2Int size)
	{
		// The cursor cell is the lowest corner: cursor (3,3) with size (2,2) lights (3,3), (4,3),
		// (3,4) and (4,4).
		Vector2Int cursorPos = CreatorCursor.Instance.CursorPosition;
		CreatorGridHelper.Instance.DisableAllCells();

		int xMin, xMax, yMin, yMax;
		xMin = cursorPos.x;
		xMax = cursorPos.x + size.x - 1;
		yMin = cursorPos.y;
		yMax = cursorPos.y + size.y - 1;

		for (int x = xMin; x <= xMax; x++)
			for (int y = yMin; y <= yMax; y++)
				CreatorGridHelper.Instance.EnableCellAt(new Vector2Int(x, y));
	}

    /// <summary>
    /// Start the battle scene
    /// </summary>
    public void OnTestLevel()
	{
		AudioManager.Instance.PlaySfx(AudioFiles.Instance.UISelectAcceptClip);

		// Saves first so the test scene plays the current edits.
		SingletonMonoBehaviour<Creator>.Instance.SaveNow();

		//profile
		PlayerProfile.PreviousScene = PlayerProfile.SceneId.Creator;

		//Assign some test profile to allow us to play straight from creator
		SingletonMonoBehaviour<PlayerProfile>.Instance.NewProfile(99);

		//Select a random hero that the user did not pick before

		#region Hero Selection

		//we need to give the player 3 random characters for this to work
		List<AssetId> heroIds = new List<AssetId>();
		heroIds.Add(PrefabLibrary.BarbarianId);
		heroIds.Add(PrefabLibrary.WizardId);
		heroIds.Add(PrefabLibrary.DwarfId);
		heroIds.Add(PrefabLibrary.ArcherId);
		heroIds.Add(PrefabLibrary.FireMageId);
		heroIds.Add(PrefabLibrary.PrinceId);
		heroIds.Add(PrefabLibrary.LancerId);
		heroIds.Add(PrefabLibrary.LadyId);
		heroIds.Add(PrefabLibrary.KnightId);
		heroIds.Add(PrefabLibrary.SavagerId);
		// One starting hero per spawn entry, written to the same index of
		// HeroCamp.SelectedStartingHeroes. An entry whose HeroId is Nill gets a random pool hero;
		// cards come from that character's CreatureClothes, and potions, equipment and runes are
		// copied from the entry.
		for (int i = 0; i < SingletonMonoBehaviour<Creator>.Instance.HeroesSpawnData.Length; i++)
		{
			MapData.CreatorHeroSpawnSetupData hero = SingletonMonoBehaviour<Creator>.Instance.HeroesSpawnData[i];
			HeroCamp.StartingHeroData startingHero = new HeroCamp.StartingHeroData();
			HeroCamp.SelectedStartingHeroes[i] = startingHero;

			//data
			startingHero.HeroData = new PlayerProfile.UnlockedCharacterData();
			if (hero.HeroId == AssetId.Nill)
				startingHero.HeroData.Asset_Id = heroIds.RandomElement();
			else
				startingHero.HeroData.Asset_Id = hero.HeroId;

			CreatureClothes clothes = SingletonMonoBehaviour<PrefabLibrary>.Instance.FindCharacter(startingHero.HeroData.Asset_Id).GetComponent<CreatureClothes>();
			for (int cardIndex = 0; cardIndex < clothes.HeroCards.Length; cardIndex++)
			{
				startingHero.HeroData.HeroCards.Add(clothes.HeroCards[cardIndex].GetComponent<GlobalAssetId>().Id);
			}

			foreach (AssetId id in hero.PotionIds)
			{
				startingHero.HeroData.Potions.Add(id);
			}
			foreach (AssetId id in hero.EquipmentIds)
			{
				startingHero.HeroData.Equipment.Add(id);
			}
			foreach (AssetId id in hero.RuneIds)
			{
				startingHero.HeroData.Runes.Add(id);
			}

			//remove this id
			for (int ii = 0; ii < heroIds.Count; ii++)
			{
				if (heroIds[ii].Id == startingHero.HeroData.Asset_Id.Id)
				{
					heroIds.RemoveAt(ii);
					break;
				}
			}
		}

		#endregion

		//test
		SingletonMonoBehaviour<SceneLoader>.Instance.LoadGameFromCreator();
	}

	/// <summary>
	/// Every cell of the inclusive rectangle, unlike placement, which steps by prefab size: anchor
	/// (5,1) and cursor (3,2) give x 3 to 5 and y 1 to 2, six cells.
	/// </summary>
	List<Vector2Int> GetAllSelectedCells()
	{
		Vector2Int cursorPos = CreatorCursor.Instance.CursorPosition;
		int xMin = Mathf.Min(cursorPos.x, LeftCursorCoordinates_OnDown.x);
		int xMax = Mathf.Max(cursorPos.x, LeftCursorCoordinates_OnDown.x);
		int yMin = Mathf.Min(cursorPos.y, LeftCursorCoordinates_OnDown.y);
		int yMax = Mathf.Max(cursorPos.y, LeftCursorCoordinates_OnDown.y);

		List<Vector2Int> coordinates = new List<Vector2Int>();
		for (int x = xMin; x <= xMax; x++)
		{
			for (int y = yMin; y <= yMax; y++)
			{
				coordinates.Add(new Vector2Int(x, y));
			}
		}

		return coordinates;
	}

	void DestroyLastAddedObjectAt(Vector2Int coordinates)
	{
		List<MapObject> objects = Map.Instance.MapAreaRef.TilesAt(coordinates);
		if (objects != null && objects.Count > 0)
		{
			MapObject[] objs = objects.ToArray();
			Map.Instance.MapAreaRef.DestroyMapObject(objs[objs.Length - 1]);
		}
	}

	void DestroyAllObjectsAt(Vector2Int coordinates)
	{
		// Copied to an array first, so the loop walks a fixed snapshot even if the map area's list
		// changes as objects are destroyed.
		MapObject[] objects = Map.Instance.MapAreaRef.TilesAt(coordinates).ToArray();
		for (int i = 0; i < objects.Length; i++)
		{
			Map.Instance.MapAreaRef.DestroyMapObject(objects[i]);
		}
	}

	//the size of the currently selected prefab
	public Vector2Int GetSizeFromPrefabInstance()
	{
		// Creatures take a square of their Size; other objects use MapObject.Size. Both are read
		// from the cursor's instance, not the library prefab.
		GameObject prefabInstance = CreatorCursor.Instance.CursorPrefabInstance;
		Vector2Int prefabSize = Vector2Int.zero;

		if (prefabInstance.GetComponent<CreatureClothes>() != null)
		{
			prefabSize.x = prefabInstance.GetComponent<CreatureClothes>().Size;
			prefabSize.y = prefabInstance.GetComponent<CreatureClothes>().Size;
		}
		else
		{
			prefabSize = prefabInstance.GetComponent<MapObject>().Size;
		}

		return prefabSize;
	}
}
