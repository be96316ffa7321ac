/*
 * Controls one floor cell of the store editor: its index "x_y" fixes its grid coordinates, and its
 * opened flag and edit mode decide whether it is drawn, how it looks and whether it blocks
 * navigation. Press, drag and release on the cell highlight it and ask the edit manager to open
 * it. InitOpenGrid should run before Start, because Start reads gridX and gridY to place the cell
 * on the edit checkerboard, and the mouse handlers use the managers it stores. SetGridState is the
 * single point where the renderer, the expand sign and the NavMeshObstacle are brought in line
 * with the current state.
 */
using UnityEngine;

public class OpenGrid : MonoBehaviour {

	private RaycastHit hit;
	private string _index;
	public string index {
		get{ return this._index; }
		// Example: "3_5" gives gridX 3 and gridY 5; int.Parse throws on non-numeric parts, and a
		// value without '_' throws on s[1].
		set {
			this._index = value;
			string[] s = value.Split ('_');
			gridX = int.Parse (s [0]);
			gridY = int.Parse (s [1]);
		}
	}
	public Material gridMaterial;
	public Material notOpenedGridMaterial;
	public bool opened = false ;

	private Color opened_color = new Color (0.85f, 0.85f, 0.85f);
	private Color unopend_color = new Color (1f, 1f, 1f, 0.27f);
	private Color pressed_color = new Color (1f, 1f, 1f, 1f);

	public Renderer rend;

	public int gridX;
	public int gridY;
	public int floor;

	public GameObject expandSign;
	StoreManager storeManager;
	StoreLayoutManager layoutManager;
	EditStoreManager editManager;

	private CameraDrag cameraDrag;

	// Use this for initialization
	void Awake() {
		rend = GetComponent<Renderer> ();
		bEdit = false;
	}
	void Start () {
		bDrag = false;
		rend.enabled = true;
		SetEdit (false);
		// Cells whose coordinates share parity are drawn in edit mode, giving a checkerboard:
		// (2,4) and (1,3) show, (1,2) does not; a negative odd coordinate gives -1 here and never
		// shows.
		bShowEditBlock = ((gridX  % 2 == 0) && (gridY  % 2 == 0)) || ((gridX  % 2 == 1) && (gridY  % 2 == 1));
	}

	public void InitOpenGrid(string indexPara,int floorPara,StoreManager smPara,EditStoreManager esmPara,StoreLayoutManager slmPara,CameraDrag cdPara){
		index = indexPara;
		floor = floorPara;
		storeManager = smPara;
		editManager = esmPara;
		layoutManager = slmPara;
		cameraDrag = cdPara;
	}

	bool bDrag;
	bool bShowEditBlock;
	bool bEdit;
	void OnMouseDown()
	{
		bDrag = cameraDrag.bDrag;
		if (cameraDrag.IsTouchOverUI || !editManager.bGridMode || bDrag || editManager.bOpenPanel)
			return;
		
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

		// The raycast confirms this cell is the first thing under the pointer, not just the
		// collider that received the event.
		if (Physics.Raycast(ray, out hit) && hit.transform == transform) {
			if( layoutManager.checkCanOpen(gridX,gridY))
				SetGridState (true);
		}
	}
	void OnMouseDrag()
	{
		bDrag = cameraDrag.bDrag;
		if (cameraDrag.IsTouchOverUI || !editManager.bGridMode || bDrag || editManager.bOpenPanel) {
			SetGridState ();
			return;
		}
		
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

		// While dragging, the press highlight stays only while the pointer is still over this
		// unopened, openable cell; otherwise the normal look returns.
		if (Physics.Raycast(ray, out hit)) {
			if (!opened && hit.transform == transform && layoutManager.checkCanOpen (gridX, gridY)) {
				SetGridState (true);
			} else {
				SetGridState ();
			}
		}
	}
	void OnMouseUp()
	{
		if (cameraDrag.IsTouchOverUI)
			return;
		
		// ClickOnGrid may consume the release, in which case the cell does nothing more.
		if (editManager.ClickOnGrid (Input.mousePosition, opened))
			return;
		
		if (!editManager.bGridMode || bDrag || editManager.bOpenPanel) {
			SetGridState ();
			return;
		}
		
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

		if (Physics.Raycast(ray, out hit)) {
			if (hit.transform == transform) {
				if (opened)
					Open ();
				else {
					if (layoutManager.checkCanOpen (gridX, gridY)) {
						// The open request goes to the edit manager; this cell then redraws as
						// unopened, and its opened flag changes only through Open.
						editManager.OpenGrid (floor, gridX, gridY);
						Unopen ();
					} else {
						Unopen ();
					}
				}
			}
		}
	}

	public void Open(){

		// The renderer is fetched again in case this runs before Awake has set it.
		if (rend == null)
			rend = GetComponent<Renderer> ();

		
		opened = true;

		SetGridState ();


	}

	public void Unopen(){
		if (rend == null)
			rend = GetComponent<Renderer> ();
		
		opened = false;
		SetGridState ();
	}
	public void SetEdit (bool _bEdit)
	{
		bEdit = _bEdit;
		SetGridState ();
	}
	public void SetupSprite(Sprite sprite,Vector2 offset,Vector2 scale){

		if (opened) {

			// Reading rend.material gives this renderer its own material copy, so the texture
			// offset and scale pick a region of the sprite's texture for this cell alone.
			rend.material = gridMaterial;
			rend.material.mainTexture = sprite.texture;
			rend.material.mainTextureOffset = offset;
			rend.material.mainTextureScale = scale;
			rend.material.color = opened_color;	

		} 
	}
	public void SetupMaterial(){
		// sharedMaterial assigns the common material without creating a per-renderer copy.
		rend.sharedMaterial = notOpenedGridMaterial;
	}

	public void SetGridState()
	{
		SetGridState (false, opened, bEdit);
	}
	public void SetGridState(bool bPress)
	{
		SetGridState (bPress, opened, bEdit);
	}
	public void SetGridState(bool bPress,bool bOpened,bool bEdit)
	{
		// In edit mode unopened cells show only on checkerboard positions, with the unopened
		// material, and the expand sign marks those that can be opened; outside edit mode only
		// opened cells are visible.
		if (bEdit) {
			
			if (bPress && !bOpened) {
				rend.enabled = bShowEditBlock;
				rend.sharedMaterial = notOpenedGridMaterial;
			} else if (!bOpened) {
				rend.enabled = bShowEditBlock;
				rend.sharedMaterial = notOpenedGridMaterial;
			} else {
				rend.enabled = true;
			}
			if(expandSign != null)
				expandSign.SetActive (!bOpened && layoutManager.checkCanOpen(gridX,gridY));
		} else {
			rend.enabled = bOpened;
			rend.material.color = opened_color;
			if(expandSign != null)
				expandSign.SetActive (false);
		}
		// Unopened cells get a carving NavMeshObstacle sized from the BoxCollider with height 1,
		// so agents route around them; the null check adds at most one, and opening removes it.
		if (!bOpened) {
			if (GetComponent<UnityEngine.AI.NavMeshObstacle>() == null) {
				UnityEngine.AI.NavMeshObstacle obstacle = (rend.gameObject.AddComponent<UnityEngine.AI.NavMeshObstacle>() as UnityEngine.AI.NavMeshObstacle);
				Vector3 size = rend.GetComponent<BoxCollider>().size;
				size.y = 1f;
				obstacle.size = size;
				obstacle.carving = true;
			}
		} else if(GetComponent<UnityEngine.AI.NavMeshObstacle>() != null) {
			Destroy (rend.gameObject.GetComponent<UnityEngine.AI.NavMeshObstacle> ());
		}
	}
}
