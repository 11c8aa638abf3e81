/*
 * Paints into a texture shown on a plane, picking the pixel under the centre of the drawing camera
 * by raycast each frame and applying the current BrushType while the left button is held. Box,
 * Circle and Line previews record each pixel they overwrite in Points, so every redraw first rolls
 * back the previous preview and then draws again from First_Pos to the new pixel. Releasing a
 * mouse button commits the stroke by saving a snapshot into savedTextures, a history of at most 13
 * entries. Undo and Redo move history_id through that history, and a save made after an undo drops
 * the redo entries. syncPics swaps in a received PNG as the working texture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DrawLocal : MonoBehaviour
{
	public GameObject Plane;
	public Player p;
	public float time;

	private float nextTimeUpdate;
	/// <summary>
	/// Filled by SendPics with the PNG encoding of a texture, taken after the frame has finished
	/// rendering.
	/// </summary>
	public byte[] Pics;
	public bool canVote;

	/// <summary>
	/// One pixel saved before a shape preview painted over it; pr_color is the colour Undo_Points
	/// puts back.
	/// </summary>
	[Serializable]
	public class PointClass
	{
		public Color pr_color;
		public Color nx_color;
		public int pos_x;
		public int pos_y;
	}

	[Serializable]
	public class Saved_PointsClass
	{
		public List<PointClass> Points;
	}

	public GameObject moneta;
	public Animator animBody;

	public GameObject Hand;
	public Camera DrawCam;
	public Animator anim_hand;
	public LayerMask lmask;
	public Texture2D textureNew;
	public Color color;
	Color click_color;

	/// <summary>
	/// True from the frame after the left button is pressed until it is released; Update paints
	/// only while it is set, and the Bomb case clears it.
	/// </summary>
	public bool isDraw = false;
	/// <summary>
	/// Pixel coordinates of the last raycast hit; they keep their old values on frames where the
	/// ray misses.
	/// </summary>
	int ImageX;
	int ImageY;
	public bool canPaint;
	bool isErase;

	/// <summary>
	/// Index into Tool_Objects of the active tool; it starts at 0, so the first SetTool hides
	/// element 0.
	/// </summary>
	int Tool;

	/// <summary>
	/// Side of the eraser square, and the thickness of Line and Box strokes.
	/// </summary>
	public int Tool_Size;

	public BrushType Type;

	public int sizeX;
	public int sizeY;
	public int Spray_Speed;

	/// <summary>
	/// Pixel where the current press began; it anchors every shape preview.
	/// </summary>
	Vector2 First_Pos;
	/// <summary>
	/// Hit pixel of the last shape redraw, compared each frame so a shape is redrawn only when the
	/// aim moves.
	/// </summary>
	Vector2 Last_Pos;

	public GameObject[] Tool_Objects;

	public AudioClip fxFill;
	public AudioClip fxBomb;
	public AudioClip fxUndoRedo;

	public float Timer = 0.005f;

	Vector3 rs, re;
	Vector2 lp;

	Vector2 pixelUV;
	Vector2 pixelUVOld;

	/// <summary>
	/// Set when the ray misses or nothing is being drawn, so the next painted frame starts a new
	/// pen segment instead of joining to a stale pixelUVOld.
	/// </summary>
	private bool wentOutside;

	float nextTextUpdt;
	bool wantUpdateText;
	bool slide;
	/// <summary>
	/// Fill cooldown: a fill fires only when this is below zero and then resets it to 1.3 s. While
	/// Fill is held it is reduced both in the Fill case and at the end of Update.
	/// </summary>
	public float Timer_One;

	public bool hiQualityBrush = false;

	/// <summary>
	/// Sum of deltaTime; it drives the 0.1 s Apply throttle and records pressTime.
	/// </summary>
	float gameTimer;
	float pressTime;
	bool first;
	Vector2 firstPress;
	public float tSens;

	/// <summary>
	/// Values derived from brushSize by SetBrushSize; DrawLine uses brushSizeDiv4 to space its
	/// stamps.
	/// </summary>
	private int brushSizeX1 = 48;
	private int brushSizeX4 = 96;
	public int brushSize = 24;
	private int brushSizeXbrushSize = 24 * 24;
	private int brushSizeDiv4 = 6;

	public bool rayCast;
	public List<PointClass> Points;

	/// <summary>
	/// Snapshots, oldest first. history_id is how many steps back from the newest entry the canvas
	/// shows, so 0 means the newest.
	/// </summary>
	public List<Texture2D> savedTextures;
	private int history_id;
	public bool isCanAcivate = true;

	void Start()
	{

		// Point filtering draws each texel as a hard square when magnified.
		textureNew = new Texture2D(sizeX, sizeY, TextureFormat.RGB24, false);
		textureNew.filterMode = FilterMode.Point;


		// The renderer shows this same texture object, so SetPixel plus Apply becomes visible on
		// the plane.
		Plane.GetComponent<Renderer>().material.mainTexture = textureNew;
		// ImageX and ImageY are still 0 here, before any raycast has run.
		textureNew.FloodFillArea(ImageX, ImageY, Color.white);
		textureNew.Apply();
		// Stores the blank canvas as the first history entry, so Undo has a base state.
		SaveImage();

		// For size 1, brushSizeDiv4 is 1 >> 2 = 0, so DrawLine stamps every pixel it visits.
		SetBrushSize(1);
	}

	/// <summary>
	/// The float is truncated to an int. For size 9: X1 = 18, the square is 81, X4 = 324 and Div4 =
	/// 9 &gt;&gt; 2 = 2. Div4 is forced to 0 when hiQualityBrush is set.
	/// </summary>
	public void SetBrushSize(float size)
	{
		brushSize = (int)size;
		brushSizeX1 = brushSize << 1;
		brushSizeXbrushSize = brushSize * brushSize;
		brushSizeX4 = brushSizeXbrushSize << 2;
		brushSizeDiv4 = hiQualityBrush ? 0 : brushSize >> 2;
	}

	/// <summary>
	/// Saves a snapshot after clearing, without clearing the history, so a reset can be undone.
	/// </summary>
	public void ResetImage()
	{
		textureNew.FloodFillArea(ImageX, ImageY, Color.white);
		textureNew.Apply();
		SaveImage();
	}

	void Add_Point(int _x, int _y, Color pr_c)
	{
		PointClass _p = new PointClass();
		_p.pr_color = pr_c;

		_p.pos_x = _x;
		_p.pos_y = _y;

		Points.Add(_p);
	}

	/// <summary>
	/// Restores saved pixels newest first, so a pixel recorded twice ends with the colour it had
	/// before the preview.
	/// </summary>
	void Undo_Points()
	{
		for (int i = Points.Count - 1; i >= 0; i--)
		{
			textureNew.SetPixel(Points[i].pos_x, Points[i].pos_y, Points[i].pr_color);
		}
		textureNew.Apply();

		// Empties the record so the next preview records only its own pixels.
		Points.Clear();
	}

	/// <summary>
	/// Raycasts, paints with the current tool, throttles Apply, then reads the mouse. Because input
	/// is read last, the press frame only sets isDraw and painting starts on the next frame.
	/// </summary>
	void Update()
	{
		gameTimer += Time.deltaTime;

		// Viewport (0.5, 0.5) is the screen centre; the cursor is locked, so the aim follows the
		// camera.
		Ray ray = DrawCam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
		RaycastHit hit;

		if (Physics.Raycast(ray, out hit, 50, lmask))
		{
			if (hit.collider != null)
			{
				rayCast = true;
			}

			// textureCoord is in 0..1; with u = 0.25 and a width of 512, ImageX = 128.
			ImageX = (int)(hit.textureCoord.x * textureNew.width);
			ImageY = (int)(hit.textureCoord.y * textureNew.height);
			if (hit.collider.CompareTag("Plane"))
			{
				if (isDraw)
				{
					pixelUVOld = pixelUV;
					pixelUV.x = ImageX;
					pixelUV.y = ImageY;

					if (wentOutside)
					{
						pixelUVOld = pixelUV;
						wentOutside = false;
					}

					switch (Type)
					{
						case BrushType.Pen:
							// Pen sets only the hit pixel here; the second switch below joins it
							// to the previous pixel.
							textureNew.SetPixel(ImageX, ImageY, color);
							textureNew.Apply();
							break;

						case BrushType.Eraser:

							// Whitens a square that extends up and right from the hit pixel.
							// Tool_Size 3 covers x..x+2 by y..y+2, which is 9 pixels.
							for (int i = 0; i < Tool_Size; i++)
							{
								for (int j = 0; j < Tool_Size; j++)
								{
									textureNew.SetPixel(ImageX + i, ImageY + j, Color.white);
								}
							}
							textureNew.Apply();

							break;

						case BrushType.Spray:

							// Nine tries, each with a 4-in-10 chance (Range(0,10) returns 0 to 9),
							// to place a pixel within radius 3. The int casts truncate toward
							// zero.
							for (int i = 0; i < 3; i++)
							{
								for (int j = 0; j < 3; j++)
								{
									if (UnityEngine.Random.Range(0, 10) < 4)
									{
										Vector2 c = UnityEngine.Random.insideUnitCircle * 3;
										textureNew.SetPixel(ImageX + (int)c.x, ImageY + (int)c.y, color);
									}

								}
							}

							textureNew.Apply();
							break;

						case BrushType.Fill:

							if (Timer_One < 0)
							{
								textureNew.FloodFillArea(ImageX, ImageY, color);
								textureNew.Apply();

								AudioManager.instance.PlaySound2D(fxFill);

								Timer_One = 1.3f;
							}
							else
							{
								Timer_One -= Time.deltaTime;
							}

							break;

						case BrushType.Box:

							// Redraws only when the hit pixel changes. The old preview is undone
							// first, so dragging never leaves trails, and the last preview stays
							// once Points is cleared on release.
							if (Last_Pos != new Vector2(ImageX, ImageY))
							{
								Last_Pos = new Vector2(ImageX, ImageY);

								Undo_Points();
								Draw_Box();
								textureNew.Apply();
							}

							break;

						case BrushType.Circle:

							if (Last_Pos != new Vector2(ImageX, ImageY))
							{
								Last_Pos = new Vector2(ImageX, ImageY);

								Undo_Points();
								Draw_Circle();
								textureNew.Apply();
							}

							break;

						case BrushType.Line:

							if (Last_Pos != new Vector2(ImageX, ImageY))
							{
								Last_Pos = new Vector2(ImageX, ImageY);

								Undo_Points();
								Draw_Line();
								textureNew.Apply();
							}

							break;

						case BrushType.Bomb:
							Bomb(true);
							// One wipe a press: the held button does not wipe again.
							isDraw = false;
							break;

						default:
							break;
					}

					// For Pen, DrawLine fills the gap from last frame's pixel, so fast motion
					// leaves no holes. Its Apply is deferred through wantUpdateText.
					switch (Type)
					{
						case BrushType.Pen:
							DrawLine(pixelUVOld, pixelUV);
							wantUpdateText = true;

							break;
						default:
							break;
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

		// Applies the pen's pending changes at most once every 0.1 s of gameTimer.
		if (wantUpdateText && nextTextUpdt < gameTimer)
		{
			nextTextUpdt = gameTimer + 0.1f;
			textureNew.Apply();
			wantUpdateText = false;
		}


		if (canPaint)
		{
			if (Input.GetMouseButton(0))
			{
				// first detects the press edge, so this block runs once for each press.
				if (first == false)
				{

					Cursor.lockState = CursorLockMode.Locked;
					Cursor.visible = false;

					pressTime = gameTimer;
					First_Pos = new Vector2(ImageX, ImageY);
					first = true;
					isDraw = true;

					anim_hand.SetBool("Draw", isDraw);
					animBody.SetBool("paint", isDraw);

				}
			}
			else
			{
				// GetMouseButtonUp is true only on the release frame. Clearing Points keeps the
				// preview on the canvas, and SaveImage records the stroke.
				if (isDraw && Input.GetMouseButtonUp(0)) { Points.Clear(); SaveImage(); }
				first = false;
				isDraw = false;

				anim_hand.SetBool("Draw", isDraw);
				animBody.SetBool("paint", isDraw);
			}

			// Erase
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
			{
				if (isErase && Input.GetMouseButtonUp(1)) { Points.Clear(); SaveImage(); }
			}
		}

		if (Timer_One > 0f) { Timer_One -= Time.deltaTime; }
	}

	/// <summary>
	/// Whitens the whole sizeX by sizeY canvas, discards the history and saves the blank canvas as
	/// its only entry; s chooses whether fxBomb plays.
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
		// Reset before SaveImage so it takes the plain append path; with history_id above 0 it
		// would index into the list that is about to be cleared.
		history_id = 0;
		textureNew.Apply();

		// Destroy frees each snapshot texture; clearing the list alone would not.
		savedTextures.ForEach(Destroy);
		savedTextures.Clear();
		SaveImage();

		if (s) AudioManager.instance.PlaySound2D(fxBomb);
	}

	/// <summary>
	/// Integer line walk from start to end. Because of the else if, each step moves along one axis
	/// only, so the path is 4-connected. From (0,0) to (3,1): dx = 3, dy = 1, err = 2, visiting
	/// (0,0), (1,0), (2,0), (3,0) and (3,1).
	/// </summary>
	public void DrawLine(int startX, int startY, int endX, int endY)
	{
		int x2 = endX;
		int y2 = endY;
		int w = x2 - startX;
		int dx = w < 0 ? -w : w;
		int h = y2 - startY;
		int dy = h < 0 ? -h : h;
		int x1 = startX < endX ? 1 : -1;
		int y1 = startY < endY ? 1 : -1;
		int err = dx - dy;

		int l = 0;
		while (true)
		{
			if (hiQualityBrush)
			{
				DrawCircle(startX, startY);
			}
			else
			{
				// Without hiQualityBrush, a pixel is stamped only when l exceeds brushSizeDiv4.
				// For Div4 = 2 that is every third pixel, starting with the third.
				l++;
				if (l > brushSizeDiv4)
				{
					l = 0;
					DrawCircle(startX, startY);
				}
			}

			// Checked after stamping, so the end pixel is visited before the loop stops.
			if (startX == x2 && startY == y2)
			{
				break;
			}

			int e2 = 2 * err;

			if (e2 > -dy)
			{
				err -= dy;
				startX += x1;
			}
			else if (e2 < dx)
			{
				err += dx;
				startY += y1;
			}
		}
	}

	/// <summary>
	/// The float coordinates are truncated toward zero.
	/// </summary>
	public void DrawLine(Vector2 start, Vector2 end)
	{
		DrawLine((int)start.x, (int)start.y, (int)end.x, (int)end.y);
	}

	/// <summary>
	/// Sets a single pixel in the current colour.
	/// </summary>
	public void DrawCircle(int x, int y)
	{
		textureNew.SetPixel(x, y, color);
	}

	/// <summary>
	/// Waits for the end of the frame before encoding the texture.
	/// </summary>
	IEnumerator SendPics(Texture2D p)
	{
		yield return new WaitForEndOfFrame();
		Pics = p.EncodeToPNG();
	}

	[PunRPC]
	void syncPics(int pos, byte[] receivedByte)
	{
		if (receivedByte == null || LevelManager.instance.Planes == null) return;
		if (pos < 0 || pos >= LevelManager.instance.Planes.Count()) return;
		Texture2D p = new Texture2D(sizeX, sizeY, TextureFormat.RGB24, false);
		p.filterMode = FilterMode.Point;
		if (!p.LoadImage(receivedByte)) return;
		textureNew = p;
		LevelManager.instance.Planes[pos].GetComponent<Renderer>().material.mainTexture = p;
	}

	void SaveImage()
	{
		// Snapshots hold their pixels in reverse order, which is the image turned 180 degrees.
		// Undo and Redo reverse them again when restoring.
		Color32[] pixels = textureNew.GetPixels32();
		Array.Reverse(pixels);


		Texture2D myTexture2D = new Texture2D(sizeX, sizeY);
		myTexture2D.SetPixels32(pixels);
		myTexture2D.Apply();

		// history_id above 0 means an undone state is on screen; with 5 entries and history_id 2
		// that is index 2. The history shrinks to that state plus the new image, so the redo steps
		// are lost.
		if (history_id > 0)
		{
			Color32[] _pixels = savedTextures[savedTextures.Count - 1 - history_id].GetPixels32();


			Texture2D txt2D = new Texture2D(sizeX, sizeY);
			txt2D.SetPixels32(_pixels);
			txt2D.Apply();

			savedTextures.ForEach(Destroy);
			savedTextures.Clear();
			savedTextures.Add(txt2D);
			savedTextures.Add(myTexture2D);
		}
		else
		{
			savedTextures.Add(myTexture2D);
		}


		// Each call adds at most one net entry, so removing one oldest entry keeps the count at 13
		// or below.
		if (savedTextures.Count > 13) { Destroy(savedTextures[0]); savedTextures.RemoveAt(0); }
		history_id = 0;
	}

	/// <summary>
	/// The check keeps Count - 1 - history_id at 0 or more. With 3 entries, Undo restores index 1
	/// and then index 0, and then it stops.
	/// </summary>
	public void Undo()
	{
		if (savedTextures.Count > history_id + 1)
		{
			history_id++;
			Color32[] pixels = savedTextures[savedTextures.Count - 1 - history_id].GetPixels32();
			Array.Reverse(pixels);
			textureNew.SetPixels32(pixels);
			textureNew.Apply();
			AudioManager.instance.PlaySound2D(fxUndoRedo);
		}
	}

	/// <summary>
	/// Steps back toward the newest entry; history_id 1 to 0 restores the last snapshot.
	/// </summary>
	public void Redo()
	{
		if (history_id > 0 && savedTextures.Count > 1)
		{
			history_id--;
			Color32[] pixels = savedTextures[savedTextures.Count - 1 - history_id].GetPixels32();

			Array.Reverse(pixels);
			textureNew.SetPixels32(pixels);
			textureNew.Apply();
			AudioManager.instance.PlaySound2D(fxUndoRedo);
		}
	}

	/// <summary>
	/// Hides the hand, then swaps the tool objects after 0.15 s.
	/// </summary>
	public void SetTool(int i)
	{
		Hand.SetActive(false);
		StartCoroutine(Set_Tool(i));
	}

	IEnumerator Set_Tool(int i)
	{
		yield return new WaitForSeconds(0.15f);
		// Tool still holds the previous index here, so that tool object is the one hidden.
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
	/// Same as Bomb(bool), but the sound plays unless Type is BrushType.Voiting.
	/// </summary>
	public void Bomb()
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

		if (Type != BrushType.Voiting) AudioManager.instance.PlaySound2D(fxBomb);
	}

	/// <summary>
	/// Samples 100 points from First_Pos toward Last_Pos at t = 0 to 0.99, so Last_Pos itself is
	/// never sampled. From (10,10) to (60,20), i = 50 gives (35,15). Thickness runs along the
	/// diagonal, adding j to both axes.
	/// </summary>
	void Draw_Line()
	{
		for (int i = 0; i < 100; i++)
		{
			Vector2 pos = new Vector2();
			pos = Vector2.Lerp(First_Pos, Last_Pos, 0.01f * i);

			for (int j = 0; j < Tool_Size; j++)
			{
				if (Points.Count > 0)
				{
					// Skips recording when the pixel equals the last recorded one, so consecutive
					// samples on the same pixel don't keep its painted colour as a second entry.
					if (Points[Points.Count - 1].pos_x != (int)pos.x + j || (int)pos.y + j != Points[Points.Count - 1].pos_y)
						Add_Point((int)pos.x + j, (int)pos.y + j, textureNew.GetPixel((int)pos.x + j, (int)pos.y + j));
				}
				else {
					Add_Point((int)pos.x + j, (int)pos.y + j, textureNew.GetPixel((int)pos.x + j, (int)pos.y + j));
				}

				textureNew.SetPixel((int)pos.x + j, (int)pos.y + j, color);
			}
		}
	}

	/// <summary>
	/// Half the drag width and half the drag height. The smaller becomes the radius of a circle
	/// centred on the drag midpoint, and every texture pixel is tested on each redraw. From (10,10)
	/// to (50,30): rasX = 20, rasY = 10, centre (30,20), radius 10, so pixels at a distance of 10
	/// up to just under 11 are painted.
	/// </summary>
	void Draw_Circle()
	{
		int rasX = (int)(Vector2.Distance(First_Pos, new Vector2(Last_Pos.x, First_Pos.y)) / 2);
		int rasY = (int)(Vector2.Distance(First_Pos, new Vector2(First_Pos.x, Last_Pos.y)) / 2);

		Vector2 Ras = Vector2.Lerp(First_Pos, Last_Pos, 0.5f);

		if (rasX > rasY)
		{
			for (int i = 0; i < sizeX; i++)
			{
				for (int j = 0; j < sizeY; j++)
				{
					if ((int)Vector2.Distance(new Vector2(i, j), Ras) == rasY)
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
					if ((int)Vector2.Distance(new Vector2(i, j), Ras) == rasX)
					{
						Add_Point(i, j, textureNew.GetPixel(i, j));
						textureNew.SetPixel(i, j, color);
					}
				}
			}
		}
	}


	/// <summary>
	/// Picks one of four branches by drag direction. Vertical edges grow from First_Pos.x by -i and
	/// from Last_Pos.x by +i; horizontal edges grow from Last_Pos.y by -i and from First_Pos.y by
	/// +i. From (10,10) to (20,15) with Tool_Size 2, the edges are x = 10, 9 and x = 20, 21 over y
	/// 10..14, and y = 15, 14 and y = 10, 11 over x 10..19.
	/// </summary>
	void Draw_Box()
	{
		if (First_Pos.x < Last_Pos.x)
		{
			if (First_Pos.y < Last_Pos.y)
			{
				for (int i = 0; i < Tool_Size; i++)
				{
					for (int asd = 0; asd < Last_Pos.y - First_Pos.y; asd++)
					{
						Add_Point((int)First_Pos.x - i, (int)First_Pos.y + asd, textureNew.GetPixel((int)First_Pos.x - i, (int)First_Pos.y + asd));
						textureNew.SetPixel((int)First_Pos.x - i, (int)First_Pos.y + asd, color);
						Add_Point((int)Last_Pos.x + i, (int)First_Pos.y + asd, textureNew.GetPixel((int)Last_Pos.x + i, (int)First_Pos.y + asd));
						textureNew.SetPixel((int)Last_Pos.x + i, (int)First_Pos.y + asd, color);
					}
				}

				for (int i = 0; i < Tool_Size; i++)
				{
					for (int asd = 0; asd < Last_Pos.x - First_Pos.x; asd++)
					{
						Add_Point((int)First_Pos.x + asd, (int)Last_Pos.y - i, textureNew.GetPixel((int)First_Pos.x + asd, (int)Last_Pos.y - i));
						textureNew.SetPixel((int)First_Pos.x + asd, (int)Last_Pos.y - i, color);
						Add_Point((int)First_Pos.x + asd, (int)First_Pos.y + i, textureNew.GetPixel((int)First_Pos.x + asd, (int)First_Pos.y + i));
						textureNew.SetPixel((int)First_Pos.x + asd, (int)First_Pos.y + i, color);
					}
				}

			}

			// At most one of the y branches runs; equal y values skip both, leaving only the
			// corner pixel.
			if (First_Pos.y > Last_Pos.y)
			{
				for (int i = 0; i < Tool_Size; i++)
				{
					for (int asd = 0; asd < First_Pos.y - Last_Pos.y; asd++)
					{
						Add_Point((int)First_Pos.x - i, (int)First_Pos.y - asd, textureNew.GetPixel((int)First_Pos.x - i, (int)First_Pos.y - asd));
						textureNew.SetPixel((int)First_Pos.x - i, (int)First_Pos.y - asd, color);
						Add_Point((int)Last_Pos.x + i, (int)First_Pos.y - asd, textureNew.GetPixel((int)Last_Pos.x + i, (int)First_Pos.y - asd));
						textureNew.SetPixel((int)Last_Pos.x + i, (int)First_Pos.y - asd, color);
					}
				}

				for (int i = 0; i < Tool_Size; i++)
				{
					for (int asd = 0; asd < Last_Pos.x - First_Pos.x; asd++)
					{
						Add_Point((int)First_Pos.x + asd, (int)Last_Pos.y - i, textureNew.GetPixel((int)First_Pos.x + asd, (int)Last_Pos.y - i));
						textureNew.SetPixel((int)First_Pos.x + asd, (int)Last_Pos.y - i, color);
						Add_Point((int)First_Pos.x + asd, (int)First_Pos.y + i, textureNew.GetPixel((int)First_Pos.x + asd, (int)First_Pos.y + i));
						textureNew.SetPixel((int)First_Pos.x + asd, (int)First_Pos.y + i, color);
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
					for (int asd = 0; asd < Last_Pos.y - First_Pos.y; asd++)
					{
						Add_Point((int)First_Pos.x - i, (int)First_Pos.y + asd, textureNew.GetPixel((int)First_Pos.x - i, (int)First_Pos.y + asd));
						textureNew.SetPixel((int)First_Pos.x - i, (int)First_Pos.y + asd, color);
						Add_Point((int)Last_Pos.x + i, (int)First_Pos.y + asd, textureNew.GetPixel((int)Last_Pos.x + i, (int)First_Pos.y + asd));
						textureNew.SetPixel((int)Last_Pos.x + i, (int)First_Pos.y + asd, color);
					}
				}

				for (int i = 0; i < Tool_Size; i++)
				{
					for (int asd = 0; asd < First_Pos.x - Last_Pos.x; asd++)
					{
						Add_Point((int)First_Pos.x - asd, (int)Last_Pos.y - i, textureNew.GetPixel((int)First_Pos.x - asd, (int)Last_Pos.y - i));
						textureNew.SetPixel((int)First_Pos.x - asd, (int)Last_Pos.y - i, color);
						Add_Point((int)First_Pos.x - asd, (int)First_Pos.y + i, textureNew.GetPixel((int)First_Pos.x - asd, (int)First_Pos.y + i));
						textureNew.SetPixel((int)First_Pos.x - asd, (int)First_Pos.y + i, color);
					}
				}

			}

			if (First_Pos.y > Last_Pos.y)
			{
				for (int i = 0; i < Tool_Size; i++)
				{
					for (int asd = 0; asd < First_Pos.y - Last_Pos.y; asd++)
					{
						Add_Point((int)First_Pos.x - i, (int)First_Pos.y - asd, textureNew.GetPixel((int)First_Pos.x - i, (int)First_Pos.y - asd));
						textureNew.SetPixel((int)First_Pos.x - i, (int)First_Pos.y - asd, color);
						Add_Point((int)Last_Pos.x + i, (int)First_Pos.y - asd, textureNew.GetPixel((int)Last_Pos.x + i, (int)First_Pos.y - asd));
						textureNew.SetPixel((int)Last_Pos.x + i, (int)First_Pos.y - asd, color);
					}
				}

				for (int i = 0; i < Tool_Size; i++)
				{
					for (int asd = 0; asd < First_Pos.x - Last_Pos.x; asd++)
					{
						Add_Point((int)First_Pos.x - asd, (int)Last_Pos.y - i, textureNew.GetPixel((int)First_Pos.x - asd, (int)Last_Pos.y - i));
						textureNew.SetPixel((int)First_Pos.x - asd, (int)Last_Pos.y - i, color);
						Add_Point((int)First_Pos.x - asd, (int)First_Pos.y + i, textureNew.GetPixel((int)First_Pos.x - asd, (int)First_Pos.y + i));
						textureNew.SetPixel((int)First_Pos.x - asd, (int)First_Pos.y + i, color);
					}
				}
			}
		}


		// The loop bounds are exclusive, so the far corner is painted separately.
		Add_Point((int)Last_Pos.x, (int)Last_Pos.y, textureNew.GetPixel((int)Last_Pos.x, (int)Last_Pos.y));
		textureNew.SetPixel((int)Last_Pos.x, (int)Last_Pos.y, color);
	}
}
