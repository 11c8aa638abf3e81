/*
 * Turns the centre of DrawCam's view into a brush on a texture. Only the owning client paints,
 * keeps history and sends the picture; other copies only receive it. Each frame Update raycasts
 * into textureNew's pixel grid and applies the selected BrushType while isDraw is set. Mouse
 * presses set isDraw, First_Pos and the animations. A release saves a snapshot into savedTextures,
 * the undo/redo history that history_id indexes. The texture is sent as PNG to other clients by
 * syncPics when LevelManager.instance exists, otherwise by syncCroc, and each receiver shows it on
 * a plane.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Draw : MonoBehaviour {

    public bool isCanAcivate = true;

    public Player p;

    public typeGame gameType;

	/// <summary>
	/// Running sum of Time.deltaTime, counted only on the owner; nextTimeUpdate is the value of
	/// time at which the next PNG is sent.
	/// </summary>
	public float time;
	private float nextTimeUpdate;

 	/// <summary>
 	/// Bytes of the most recent PNG encoding sent to other clients.
 	/// </summary>
 	public byte[] Pics;

 	/// <summary>
 	/// Cleared after the first successful vote, so each instance votes at most once until something
 	/// sets it again.
 	/// </summary>
 	public bool canVote;

 	public GameObject moneta;

 	public Animator animBody;

    public PhotonView pview;

    public Camera DrawCam;

    public Animator anim_hand;
    public GameObject Hand;

    public GameObject[] Tool_Objects;

    public LayerMask lmask;

    public float Timer = 0.005f;

    /// <summary>
    /// Derived from brushSize. After SetBrushSize these hold 2×brushSize and 4×brushSize², which is
    /// not what the 24-based initial values give.
    /// </summary>
    private int brushSizeX1 = 24*2; //brushSize*2
    private int brushSizeX4 = 24*4;
    public int brushSize = 24;

    public Texture2D textureNew;

    public Color color;
    private Color click_color;

    public bool isDraw;
    private bool isErase;

    public bool canPaint;

    /// <summary>
    /// Pixel under the screen centre from the last raycast that hit; both keep their old value on
    /// frames where the ray misses.
    /// </summary>
    private int ImageX, ImageY;

    private Color[] pixels;

    /// <summary>
    /// Index into Tool_Objects of the tool model now shown; it starts at 0, so the first SetTool
    /// hides Tool_Objects[0].
    /// </summary>
    private int Tool;
    /// <summary>
    /// Side length in pixels of the eraser square, and edge thickness in Draw_Box.
    /// </summary>
    public int Tool_Size;

    public bool hiQualityBrush;

    public BrushType Type;

    public int sizeX, sizeY, 
			   Spray_Speed;

    // Line,Circle and Box var's
    private Vector2 First_Pos,
                    Last_Pos;

    public AudioClip fxFill, fxBomb, fxUndoRedo;

    private RaycastHit hit;

    /// <summary>
    /// Cooldown for Fill, in seconds. While Fill is held it is lowered both in the Fill branch and
    /// at the end of Update, so the 1.3 s reset runs out in about 0.65 s of holding.
    /// </summary>
    public float Timer_One;

    /// <summary>
    /// Seconds since start on the owner; used for the 0.1 s Apply throttle and pressTime.
    /// </summary>
    private float gameTimer;

    private float pressTime;

    /// <summary>
    /// first is true from the frame a left press is taken until the button is up, so the press
    /// setup runs once per press.
    /// </summary>
    private bool first, slide;

    private Vector2 firstPress;

    /// <summary>
    /// When set, a pen stroke is pending an Apply; nextTextUpdt limits those Applies to one per 0.1
    /// s of gameTimer.
    /// </summary>
    private float nextTextUpdt;
    private bool wantUpdateText;
    
    /// <summary>
    /// One pixel a shape preview overwrote, with the colour it had before, so Undo_Points can put
    /// it back.
    /// </summary>
    [System.Serializable]
    public class PointClass
    {
        public Color pr_color, nx_color;
        public int pos_x, pos_y;
    }

    [System.Serializable]
    public class Saved_PointsClass
    {
        public List<PointClass> Points;
    }

    /// <summary>
    /// Pixels overwritten by the current Box, Circle or Line preview. Clearing it on release keeps
    /// the last preview on the canvas.
    /// </summary>
    public List<PointClass> Points;

    /// <summary>
    /// History snapshots, oldest first and newest last, each holding textureNew's pixels in
    /// reversed order; Undo and Redo reverse them back.
    /// </summary>
    public List<Texture2D> savedTextures;
        
    /// <summary>
    /// Steps back from the newest snapshot that the canvas now shows; 0 means the newest.
    /// </summary>
    private int history_id;

    void Awake () 
    {
        // Remote copies skip setup; their texture is made on the first received sync.
        if(!pview.isMine)
        {
            return;
        }

        // Point filtering keeps single pixels sharp when the plane is magnified.
        textureNew = new Texture2D(sizeX, sizeY, TextureFormat.RGB24, false);
        textureNew.filterMode = FilterMode.Point;

        // ImageX and ImageY are still zero here, so the fill starts at pixel (0,0).
        textureNew.FloodFillArea(ImageX, ImageY, Color.white);
        textureNew.Apply();

        // Stores the blank canvas as the first snapshot, the base that Undo can return to.
        SaveImage();

        brushSizeX1 = brushSize << 1; //brushSize*2
        brushSizeXbrushSize = brushSize * brushSize; //brushSize*brushSize
        brushSizeX4 = brushSizeXbrushSize * 4;

        // Overrides the values just computed: with size 1 the derived fields become 2, 1, 4 and 0.
        SetBrushSize(1);
    }

    /// <summary>
    /// Declared after Awake but still initialised before it runs, like any field initialiser.
    /// </summary>
    int brushSizeXbrushSize = 24 * 24;

    /// <summary>
    /// Line steps skipped between stamps in DrawLine; 0 stamps every step.
    /// </summary>
    int brushSizeDiv4 = 24 >> 2;

    /// <summary>
    /// The float is truncated: 24.7 gives brushSize 24, brushSizeX1 48, brushSizeXbrushSize 576 and
    /// brushSizeX4 2304.
    /// </summary>
    public void SetBrushSize(float size)
    {
        brushSize = (int)size;

        brushSizeX1 = brushSize << 1; //brushSize*2

        brushSizeXbrushSize = brushSize * brushSize; //brushSize*brushSize

        brushSizeX4 = brushSizeXbrushSize*4;

        // Reads hiQualityBrush at call time, so changing that flag takes effect only on the next
        // SetBrushSize. Size 24 without it gives 24 >> 2 = 6.
        brushSizeDiv4 = hiQualityBrush ? 0 : brushSize >> 2;
    }

    /// <summary>
    /// Refills from the last hit pixel and adds a new snapshot, which also drops any steps that
    /// Redo could return to.
    /// </summary>
    public void ResetImage()
    {
        textureNew.FloodFillArea(ImageX, ImageY, Color.white);
        textureNew.Apply();

        SaveImage();
    }

    void Add_Point(int _x, int _y, Color pr_c)
    {
        PointClass pc = new PointClass();

        pc.pr_color = pr_c;
        pc.pos_x = _x;
        pc.pos_y = _y;

        Points.Add(pc);
    }

    /// <summary>
    /// Restores newest first, so a pixel recorded twice ends with its earliest, original colour.
    /// </summary>
    void Undo_Points()
    {
        for (int i = Points.Count - 1; i >= 0; i--)
        {
            textureNew.SetPixel(Points[i].pos_x, Points[i].pos_y, Points[i].pr_color);
        }
        textureNew.Apply();
        Points.Clear();
    }

    Vector3 rs, re;

    Vector2 lp;

    void Update ()
    {
         if(!pview.isMine)
        {
            return;
        }
       
        gameTimer += Time.deltaTime;
	    // Aims from the centre of DrawCam's viewport, up to 50 units away, against layers in lmask
	    // only.
	    Ray ray = DrawCam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
		if (Physics.Raycast(ray, out hit, 50, lmask))
		{
			// Maps UV to pixels: u = 0.5 on a 256-wide texture gives ImageX 128.
			ImageX = ((int)(hit.textureCoord.x * textureNew.width));
			ImageY = ((int)(hit.textureCoord.y * textureNew.height));

			// A hit on a collider not tagged Plane changes neither painting nor wentOutside.
			if (hit.collider.CompareTag("Plane"))
			{
                if (isDraw)
				{

                    pixelUVOld = pixelUV;

					pixelUV.x = ImageX;
                    pixelUV.y = ImageY;
                    // After a miss or a frame without drawing, the segment restarts at the current
                    // pixel, so the pen does not join across the gap.
                    if (wentOutside)
                    {
                        pixelUVOld = pixelUV;
                        wentOutside = false;
                    }

                    switch (Type)
                        {
                            default:
                                break;

                            case BrushType.Pen:
                            {
                                textureNew.SetPixel(ImageX, ImageY, color);

                                textureNew.Apply();
                                break;
                            }

                            case BrushType.Eraser:
                            {
                                // Fills Tool_Size × Tool_Size pixels up and right of the hit: size
                                // 3 covers (x,y) to (x+2,y+2).
                                for (int i = 0; i < Tool_Size; i++)
                                {
                                    for (int j = 0; j < Tool_Size; j++)
                                    {
                                        textureNew.SetPixel(ImageX + i, ImageY + j, Color.white);
                                    }
                                }

                                textureNew.Apply();
                                break;
                            }

                            case BrushType.Spray:
                            {
                                // Random.Range with ints excludes 5, so 4 of the 5 values pass and
                                // about 80% of frames add one dot within 3 pixels.
                                if (Random.Range(0, 5) < 4)
                                {
                                    Vector2 v2 = Random.insideUnitCircle * 3; // радиус баллончика

                                    textureNew.SetPixel(ImageX + (int)v2.x, ImageY + (int)v2.y, color);
                                }

                                textureNew.Apply();
                                break;
                            }

                            case BrushType.Fill:
                            {
                                // Timer_One starts at 0 and must drop below zero, so the first
                                // fill lands one frame after the press.
                                if (Timer_One < 0)
                                {
                                    textureNew.FloodFillArea(ImageX, ImageY, color);

                                    textureNew.Apply();

                                    AudioManager.instance.PlaySound2D(fxFill);

                                    Timer_One = 1.3f;
                                }
                                else { Timer_One -= Time.deltaTime; }
                                break;
                            }

                            case BrushType.Box:
                            {
                                // Redraws only when the hit pixel changes: the old preview is
                                // restored, then the shape is drawn again from First_Pos to the
                                // new point.
                                if (Last_Pos != new Vector2(ImageX, ImageY))
                                {
                                    Last_Pos = new Vector2(ImageX, ImageY);
                                    Undo_Points();
                                    Draw_Box();
                                    textureNew.Apply();
                                }
                            break;
                            }
                            case BrushType.Circle:
                            {
                                if (Last_Pos != new Vector2(ImageX, ImageY))
                                {
                                    Last_Pos = new Vector2(ImageX, ImageY);
                                    Undo_Points();
                                    Draw_Circle();
                                    textureNew.Apply();
                                }
                            break;
                        }

                        case BrushType.Line:
		{
                                if (Last_Pos != new Vector2(ImageX, ImageY))
                                {
                                    Last_Pos = new Vector2(ImageX, ImageY);
                                    Undo_Points();
                                    Draw_Line();
                                    textureNew.Apply();
                                }
                            break;
                            }
                            case BrushType.Bomb:
		{
                                Bomb(true);
                                // One wipe a press: the held button does not wipe again.
                                isDraw = false;
                            break;
                            }
						case BrushType.Voiting:{
						if(canVote)
						{
							// The plane's VoitPlane id is compared with this view's owner id,
							// which blocks a vote for one's own plane.
							if(!hit.collider.gameObject.GetComponent<VoitPlane>().id.Equals(pview.ownerId))
							{
								hit.collider.gameObject.GetComponent<VoitPlane>().Vote();
								canVote = false;
								moneta.gameObject.SetActive(false);
								

							}
						}
							break;
						}

                    }
				
						// Pen fills the gap between last frame's pixel and this one and leaves the
						// full Apply to the throttle below.
						switch (Type)
							{
								case BrushType.Pen:
								{
									DrawLine(pixelUVOld, pixelUV);
									wantUpdateText = true;
									break;
								}
							}
                    
					pixelUVOld = pixelUV;		
				}
                else
                {
                    wentOutside = true;
                }
			}
		}
        else
        {
            wentOutside = true;
        }

        // With gameTimer at 2.03 the next Apply is allowed after 2.13.
        if (wantUpdateText && nextTextUpdt < gameTimer)
        {
            nextTextUpdt = gameTimer + 0.1f;
            textureNew.Apply();
            wantUpdateText = false;
        }
		
		// The Voiting tool sends nothing. With a LevelManager the picture goes to the plane at
		// p.currentPosition every 4 to 12 s; Random.Range(1,10) gives 1 to 9.
		if(LevelManager.instance != null)
		{
		time+=Time.deltaTime;
		if(Type != BrushType.Voiting && nextTimeUpdate<time)
		{
			nextTimeUpdate = time + 3 + Random.Range(1,10);
			Pics = textureNew.EncodeToPNG ();
				pview.RPC ("syncPics",PhotonTargets.Others,p.currentPosition,Pics);
		}
		}else{

		time+=Time.deltaTime;
		if(Type != BrushType.Voiting && nextTimeUpdate<time)
		{
			// Without a LevelManager the single shared plane gets a send every 0.5 s.
			nextTimeUpdate = time + 0.5f;
			Pics = textureNew.EncodeToPNG ();
			pview.RPC ("syncCroc",PhotonTargets.Others,Pics);
		}
		
		}
        if (canPaint)
        {
            if (Input.GetMouseButton(0))
            {
                // The painting code above already ran this frame, so strokes begin on the next
                // frame; First_Pos anchors Box, Circle and Line.
                if (!first)
                {
                    pressTime = gameTimer;
                    First_Pos = new Vector2(ImageX, ImageY);
                    first = true;
                    isDraw = true;

                    anim_hand.SetBool("Draw", true);
                    animBody.SetBool("paint", true);
                }
            }
            else
            {
                // Runs on the release frame only. Clearing Points keeps the previewed shape, and
                // the snapshot makes the stroke one Undo step. After Bomb, isDraw is already
                // false, and Bomb saves its own snapshot.
                if (isDraw && Input.GetMouseButtonUp(0))
                {
                    Points.Clear();
                    SaveImage();
                }
                first = false;
                isDraw = false;

                anim_hand.SetBool("Draw", false);
				animBody.SetBool("paint", false);
            }

            // The right button erases the Tool_Size square whatever Type is set, and a snapshot is
            // saved when it is released.
            if (Input.GetMouseButton(1))
            {
                isErase = true;
                for (int i = 0; i < Tool_Size; i++)
                {
                    for (int j = 0; j < Tool_Size; j++)
                    {
                        textureNew.SetPixel(ImageX + i, ImageY + j, Color.white);
                    }
                }

                textureNew.Apply();
            }
            else
            if (isErase && Input.GetMouseButtonUp(1))
            {
                Points.Clear();
                SaveImage();
            }
        }
         if (Timer_One > 0)
            {
                Timer_One -= Time.deltaTime;
            }
    }

	/// <summary>
	/// Walks the grid from start to end with integer error steps. The else-if moves one axis per
	/// step, so (0,0) to (3,1) visits (0,0), (1,0), (2,0), (3,0) and (3,1).
	/// </summary>
	public void DrawLine(int startX, int startY, int endX, int endY)
	{
		int x0 = startX;
		int y0 = startY;
		int x1 = endX;
		int y1 = endY;
		
		int dx = Mathf.Abs(x1-x0);
		int dy = Mathf.Abs(y1-y0);
		int sx = x0 < x1 ? 1 : -1;
		int sy = y0 < y1 ? 1 : -1;
		int err = dx - dy;
		
		
		int ii = 0;
		for(;;)
		{
            if (hiQualityBrush)
            {
                DrawCircle(x0, y0);
            }
            else
			if (++ii > brushSizeDiv4)
			{
				ii = 0;
				DrawCircle(x0, y0);
			}
			
			if (x0 == x1 && y0 == y1) break;
			
			int e2 = 2*err;
			if (e2 > -dy)
			{
				err -= dy; x0  += sx;
			}
			else if (e2 < dx)
			{
				err += dx; y0  += sy;
			}
		}
	}

	/// <summary>
	/// Coordinates are truncated toward zero before stepping.
	/// </summary>
	public void DrawLine(Vector2 start, Vector2 end)
	{
		DrawLine((int)start.x, (int)start.y, (int)end.x, (int)end.y);
	}

 	/// <summary>
 	/// Sets one pixel in the current colour; the caller must Apply.
 	/// </summary>
 	public void DrawCircle(int x, int y)
 	{
		textureNew.SetPixel(x, y, color);
 	}

	public void EnablePlane(int i)
	{
		if(!pview.isMine)
        {
            return;            
        }
        
        LevelManager.instance.Planes[i].GetComponent<MeshCollider>().enabled = true;
        // Enabling the MeshCollider lets the centre raycast hit this plane and read texture
        // coordinates from it.
        if (LevelManager.instance.PlanesTexture[i].material.mainTexture != textureNew)
        {
            LevelManager.instance.PlanesTexture[i].material.mainTexture = textureNew;            
        }

	}
	/// <summary>
	/// Owner-only, like EnablePlane, but for the one plane held by CrocManager.
	/// </summary>
	public void EnablePlaneCroc()
	{
		if(!pview.isMine)
        {
            return;
        }
		CrocManager.singleton.Plane.GetComponent<MeshRenderer>().material.mainTexture = textureNew;
	}

	/// <summary>
	/// Runs on the other clients. It loads the decoded PNG into textureNew, made at the first call,
	/// and shows it on plane pos. LoadImage may resize the texture to the size of the PNG.
	/// </summary>
	[PunRPC]
	void syncPics(int pos,byte[] receivedByte)
	{
		Texture2D texture1= textureNew != null ? textureNew : new Texture2D (sizeX, sizeY, TextureFormat.RGB24, false);
		texture1.filterMode = FilterMode.Point;
		texture1.LoadImage(receivedByte);
		textureNew = texture1;
		LevelManager.instance.Planes[pos].GetComponent<Renderer> ().material.mainTexture = texture1;
	}
	[PunRPC]
	void syncCroc(byte[] receivedByte)
	{
		// Same loading as syncPics, shown on CrocManager's plane instead of an indexed one.
		Texture2D texture1= textureNew != null ? textureNew : new Texture2D (sizeX, sizeY, TextureFormat.RGB24, false);
		texture1.filterMode = FilterMode.Point;
		texture1.LoadImage(receivedByte);
		textureNew = texture1;
		CrocManager.singleton.Plane.GetComponent<MeshRenderer>().material.mainTexture = texture1;
	}

 	void SaveImage()
 	{
 		Color32[] sPixels = textureNew.GetPixels32();

        // Reversing the whole row-major array rotates the image 180°; Undo and Redo undo it by
        // reversing again. textureNew must be sizeX × sizeY for the pixel counts to match.
        System.Array.Reverse(sPixels);

 		Texture2D newTexture = new Texture2D(sizeX, sizeY);

 		newTexture.SetPixels32(sPixels);

        newTexture.Apply();

        // Drops the steps that Redo could reach. With 5 snapshots and history_id 2, indices 3 and
        // 4 are destroyed and the shown index 2 becomes newest before the append.
        if (history_id > 0)
 		{
             for(int i = history_id; i > 0; i--)
             {
                 Destroy(savedTextures[savedTextures.Count - i]);
                 savedTextures.RemoveAt(savedTextures.Count - i);
             }
             savedTextures.Add(newTexture);
 		}
 		else
 		{
            savedTextures.Add(newTexture);
        }

        // The cap is 20: the oldest snapshot is destroyed to free its texture.
        if(savedTextures.Count > 20)
        {
            Destroy(savedTextures[0]);
            savedTextures.RemoveAt(0);
        }

        history_id = 0;
    }

    public void Undo()
    {
        // With 3 snapshots, Undo shows index 1, then index 0, then stops because 3 > 3 fails.
        if(savedTextures.Count > history_id + 1)
        {
            history_id++;

            Color32[] gotPixels = savedTextures[savedTextures.Count - 1 - history_id].GetPixels32();

            System.Array.Reverse(gotPixels);

            textureNew.SetPixels32(gotPixels);

            textureNew.Apply();

            AudioManager.instance.PlaySound2D(fxUndoRedo);
        }
    }

    /// <summary>
    /// Moves one step toward the newest snapshot, reading the same index formula as Undo.
    /// </summary>
    public void Redo()
    {
        if(history_id > 0 && savedTextures.Count > 1)
        {
            history_id--;

            Color32[] gotPixels = savedTextures[savedTextures.Count - 1 - history_id].GetPixels32();

            System.Array.Reverse(gotPixels);

            textureNew.SetPixels32(gotPixels);

            textureNew.Apply();

            AudioManager.instance.PlaySound2D(fxUndoRedo);
        }
    }

    public void SetTool(int i)
    {
        Hand.SetActive(false);
        StartCoroutine(Set_Tool(i));
    }

    /// <summary>
    /// Swaps the tool model after 0.15 s while the hand is hidden, then shows the hand again.
    /// </summary>
    IEnumerator Set_Tool(int i)
    {
        yield return new WaitForSeconds(0.15f);
        Tool_Objects[Tool].SetActive(false);
        Tool_Objects[i].SetActive(true);
        Tool = i;
        Hand.SetActive(true);
    }

    public void SetToolSize(int i)
    {
        Tool_Size = i;
    }

    /// <summary>
    /// Paints every pixel white, destroys all snapshots and saves the blank canvas as the only one.
    /// history_id is zeroed first so SaveImage trims nothing. s turns the sound on.
    /// </summary>
    public void Bomb(bool s)
    {
        for (int i = 0; i < sizeX; i++)
        {
            for (int j = 0; j < sizeY; j++)
            {
                textureNew.SetPixel(i, j, Color.white);
            }
        }
        history_id = 0;
        textureNew.Apply();
        savedTextures.ForEach(Destroy);
        savedTextures.Clear();
        SaveImage();
        if(s)
        {
            AudioManager.instance.PlaySound2D(fxBomb);
        }
    }

    private Vector2 pixelUV, pixelUVOld;
    private bool wentOutside;

    /// <summary>
    /// Previews a straight line with 200 samples taken at t = i / 199, so t runs from 0 to 1.
    /// Each new pixel is stored before it is painted, so the next frame can restore it.
    /// </summary>
    void Draw_Line()
    {
        for (int i = 0; i < 200; i++)
        {
            Vector2 v2 = Vector2.Lerp(First_Pos, Last_Pos, i / 199f);
            // Only a pixel that differs from the last one recorded is stored, but every sample is
            // painted.
            if (Points.Count > 0)
            {
                if (Points[Points.Count - 1].pos_x != (int)v2.x || Points[Points.Count - 1].pos_y != (int)v2.y)
                    Add_Point((int)v2.x, (int)v2.y, textureNew.GetPixel((int)v2.x, (int)v2.y));
            }
            else
            {
                Add_Point((int)v2.x, (int)v2.y, textureNew.GetPixel((int)v2.x, (int)v2.y));
            }
            textureNew.SetPixel((int)v2.x, (int)v2.y, color);
        }
    }

    void Draw_Circle()
    {
        // x and y are half the drag's width and height: First (10,10) and Last (30,20) give 10 and
        // 5.
        int x = (int)Vector2.Distance(First_Pos, new Vector2(Last_Pos.x, First_Pos.y)) / 2;
        int y = (int)Vector2.Distance(First_Pos, new Vector2(First_Pos.x, Last_Pos.y)) / 2;
        Vector2 midd_pos = Vector2.Lerp(First_Pos, Last_Pos, 0.5f);
        // The smaller half-extent is the radius. Every pixel whose truncated distance from the
        // midpoint equals it is painted; here (25,15) at distance 5 from (20,15) is painted. Each
        // redraw checks all sizeX × sizeY pixels.
        if (x > y)
        {
            for (int i = 0; i < sizeX; i++)
            {
                for (int j = 0; j < sizeY; j++)
                {
                    if ((int)Vector2.Distance(new Vector2(i, j), midd_pos) == y)
                    {
                        Add_Point(i, j, textureNew.GetPixel(i, j));
                        textureNew.SetPixel(i, j, color);
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < sizeX; i++)
            {
                for (int j = 0; j < sizeY; j++)
                {
                    if ((int)Vector2.Distance(new Vector2(i, j), midd_pos) == x)
                    {
                        Add_Point(i, j, textureNew.GetPixel(i, j));
                        textureNew.SetPixel(i, j, color);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each edge is Tool_Size thick. For First (10,10), Last (14,13) and Tool_Size 2, the sides are
    /// x = 9, 10 and x = 14, 15 for y 10 to 12, and the top and bottom are y = 12, 13 and y = 10,
    /// 11 for x 10 to 13.
    /// </summary>
    void Draw_Box()
    {
        // When First_Pos and Last_Pos share an x or a y, no branch runs and only the pixel at
        // Last_Pos below is painted.
        if (First_Pos.x < Last_Pos.x)
        {
            if (First_Pos.y < Last_Pos.y)
            {
                for (int i = 0; i < Tool_Size; i++)
                {
                    for (int j = 0; j < Last_Pos.y - First_Pos.y; j++)
                    {
                        Add_Point((int)First_Pos.x - i, (int)First_Pos.y + j, textureNew.GetPixel((int)First_Pos.x - i, (int)First_Pos.y + j));
                        textureNew.SetPixel((int)First_Pos.x - i, (int)First_Pos.y + j, color);

                        Add_Point((int)Last_Pos.x + i, (int)First_Pos.y + j, textureNew.GetPixel((int)Last_Pos.x + i, (int)First_Pos.y + j));
                        textureNew.SetPixel((int)Last_Pos.x + i, (int)First_Pos.y + j, color);
                    }
                }
                for (int i = 0; i < Tool_Size; i++)
                {
                    for (int j = 0; j < Last_Pos.x - First_Pos.x; j++)
                    {
                        Add_Point((int)First_Pos.x + j, (int)Last_Pos.y - i, textureNew.GetPixel((int)First_Pos.x + j, (int)Last_Pos.y - i));
                        textureNew.SetPixel((int)First_Pos.x + j, (int)Last_Pos.y - i, color);

                        Add_Point((int)First_Pos.x + j, (int)First_Pos.y + i, textureNew.GetPixel((int)First_Pos.x + j, (int)First_Pos.y + i));
                        textureNew.SetPixel((int)First_Pos.x + j, (int)First_Pos.y + i, color);
                    }
                }
            }

            if (First_Pos.y > Last_Pos.y)
            {
                for (int i = 0; i < Tool_Size; i++)
                {
                    for (int j = 0; j < First_Pos.y - Last_Pos.y; j++)
                    {
                        Add_Point((int)First_Pos.x - i, (int)First_Pos.y - j, textureNew.GetPixel((int)First_Pos.x - i, (int)First_Pos.y - j));
                        textureNew.SetPixel((int)First_Pos.x - i, (int)First_Pos.y - j, color);

                        Add_Point((int)Last_Pos.x + i, (int)First_Pos.y - j, textureNew.GetPixel((int)Last_Pos.x + i, (int)First_Pos.y - j));
                        textureNew.SetPixel((int)Last_Pos.x + i, (int)First_Pos.y - j, color);
                    }
                }
                for (int i = 0; i < Tool_Size; i++)
                {
                    for (int j = 0; j < Last_Pos.x - First_Pos.x; j++)
                    {
                        Add_Point((int)First_Pos.x + j, (int)Last_Pos.y - i, textureNew.GetPixel((int)First_Pos.x + j, (int)Last_Pos.y - i));
                        textureNew.SetPixel((int)First_Pos.x + j, (int)Last_Pos.y - i, color);

                        Add_Point((int)First_Pos.x + j, (int)First_Pos.y + i, textureNew.GetPixel((int)First_Pos.x + j, (int)First_Pos.y + i));
                        textureNew.SetPixel((int)First_Pos.x + j, (int)First_Pos.y + i, color);
                    }
                }
            }
        }

        if (First_Pos.x > Last_Pos.x)
        {
            if (First_Pos.y < Last_Pos.y)
            {
                for (int i = 0; i < Tool_Size; i++)
                {
                    for (int j = 0; j < Last_Pos.y - First_Pos.y; j++)
                    {
                        Add_Point((int)First_Pos.x - i, (int)First_Pos.y + j, textureNew.GetPixel((int)First_Pos.x - i, (int)First_Pos.y + j));
                        textureNew.SetPixel((int)First_Pos.x - i, (int)First_Pos.y + j, color);

                        Add_Point((int)Last_Pos.x + i, (int)First_Pos.y + j, textureNew.GetPixel((int)Last_Pos.x + i, (int)First_Pos.y + j));
                        textureNew.SetPixel((int)Last_Pos.x + i, (int)First_Pos.y + j, color);
                    }
                }
                for (int i = 0; i < Tool_Size; i++)
                {
                    for (int j = 0; j < First_Pos.x - Last_Pos.x; j++)
                    {
                        Add_Point((int)First_Pos.x - j, (int)Last_Pos.y - i, textureNew.GetPixel((int)First_Pos.x - j, (int)Last_Pos.y - i));
                        textureNew.SetPixel((int)First_Pos.x - j, (int)Last_Pos.y - i, color);

                        Add_Point((int)First_Pos.x - j, (int)First_Pos.y + i, textureNew.GetPixel((int)First_Pos.x - j, (int)First_Pos.y + i));
                        textureNew.SetPixel((int)First_Pos.x - j, (int)First_Pos.y + i, color);
                    }
                }
            }

            if (First_Pos.y > Last_Pos.y)
            {
                for (int i = 0; i < Tool_Size; i++)
                {
                    for (int j = 0; j < First_Pos.y - Last_Pos.y; j++)
                    {
                        Add_Point((int)First_Pos.x - i, (int)First_Pos.y - j, textureNew.GetPixel((int)First_Pos.x - i, (int)First_Pos.y - j));
                        textureNew.SetPixel((int)First_Pos.x - i, (int)First_Pos.y - j, color);

                        Add_Point((int)Last_Pos.x + i, (int)First_Pos.y - j, textureNew.GetPixel((int)Last_Pos.x + i, (int)First_Pos.y - j));
                        textureNew.SetPixel((int)Last_Pos.x + i, (int)First_Pos.y - j, color);
                    }
                }
                for (int i = 0; i < Tool_Size; i++)
                {
                    for (int j = 0; j < First_Pos.x - Last_Pos.x; j++)
                    {
                        Add_Point((int)First_Pos.x - j, (int)Last_Pos.y - i, textureNew.GetPixel((int)First_Pos.x - j, (int)Last_Pos.y - i));
                        textureNew.SetPixel((int)First_Pos.x - j, (int)Last_Pos.y - i, color);

                        Add_Point((int)First_Pos.x - j, (int)First_Pos.y + i, textureNew.GetPixel((int)First_Pos.x - j, (int)First_Pos.y + i));
                        textureNew.SetPixel((int)First_Pos.x - j, (int)First_Pos.y + i, color);
                    }
                }
            }
        }
        // Recorded like the edges so that Undo_Points restores it on the next redraw.
        Add_Point((int)Last_Pos.x, (int)Last_Pos.y, textureNew.GetPixel((int)Last_Pos.x, (int)Last_Pos.y));
        textureNew.SetPixel((int)Last_Pos.x, (int)Last_Pos.y, color);
    }




}
