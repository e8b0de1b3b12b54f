using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Sprite : MonoBehaviour
{
	public int FPS;
	public Texture[] texture;//which image is the current sprite is dealing with? 
	public SpriteClip Animation;//current animation clip

	private Queue<SpriteClip> _animationQueue;

	public List<SpriteClip> Animations = new List<SpriteClip>();//Reference to the animation clips


	public TextAsset XmlAnimData;//File containing texture animation data.
	private bool _isPlaying; //is the sprite currently animating.

	public int TilingFactor = 1;

	public bool IsBillboarded;//Should the Anim billboard to the main camera
	public bool PlayAutomatically;//Will the Animation play onload
	private void Awake()
	{
		if (PlayAutomatically)
		{
			if (Animation != null) Play(Animation.animName,false,false,0);
			else SetUp();
		}
		
	}

	public void SetUp()
	{
		_animationQueue = new Queue<SpriteClip>();
		Animation = null;
		Animations.Clear();

		if (texture != null)
		{
			ReadXmlAnimFile();
			if (Animations.Count > 0)
			{
				Animation = Animations[0];
				CreateMaterial();	
			}
			
		}

		// With PlayAutomatically set but no clip loaded, Animation is still null here and nothing
		// is played.
		if (PlayAutomatically && Animation != null)
		{
			Play(Animation.animName, false, false, 0);
		}
	}
	

	/// <summary>
	/// A matching name stops whatever is playing and starts the clip from firstFrame; a name with
	/// no match leaves the current animation running.
	/// </summary>
	public void Play(string name, bool random = false, bool destroy = false, int fps= 0)//Plays an animation with the specific name, sets a random animation if specified to.
	{
		if (destroy)
		{
			_animationQueue.Clear();
			
		}
        foreach (var animationClip in Animations)
        {
            if (animationClip.animName == name)
            {
                Stop();
                Animation = animationClip;
                var firstFrame = 0;
                // The int overload of Random.Range excludes its upper bound, so with random set
                // the last frame is never chosen as the start.
                if (random) firstFrame = UnityEngine.Random.Range(0, Animation.frames.Length - 1);
                // SetFPS overwrites Length on the shared clip, so the new rate stays for every
                // later play of that clip.
                if(fps != 0)animationClip.SetFPS(fps);
                StartCoroutine("SpriteAnimation", firstFrame);
            }
        }
    }
	/// <summary>
	/// Unlike Play, this never calls Stop; while a clip is playing, the named clip is queued
	/// instead.
	/// </summary>
	public void Enqueue(string name, bool random = false, bool destroy = false, int fps= 0)//Plays an animation with the specific name, sets a random animation if specified to.
	{
		if (destroy)
		{
			_animationQueue.Clear();
			
		}
		foreach (var animationClip in Animations)
		{
			if (animationClip.animName == name)
			{
				if (_isPlaying)
				{
					_animationQueue.Enqueue(animationClip);
					return;
				}
				Animation = animationClip;
				var firstFrame = 0;
				if (random) firstFrame = UnityEngine.Random.Range(0, Animation.frames.Length - 1);
				if(fps != 0)animationClip.SetFPS(fps);
				StartCoroutine("SpriteAnimation", firstFrame);
			}
		}
	}

	public void Play()
	{
		StartCoroutine("TimeLineAnimation", Animations.ToArray());
		//Start the animation from a timeline with the given frames and images
	}

	public void Stop()
	{
		StopCoroutine("SpriteAnimation");
		StopCoroutine("TimeLineAnimation");
	}

	private void ReadXmlAnimFile()
	{
		//Read the XMl data if there is any
		if (XmlAnimData != null)
		{
			var xml = new XMLdata();
			var data = xml.ReadXMLAnimData(XmlAnimData.text);
			for (var i = 0; i < data.Count; i++)
			{
				// Each XML record is read as name, texture index, start frame, end frame, rows,
				// columns, loop count; a bad index or a non-numeric field throws here.
				AddClip(texture[int.Parse(data[i][1])],data[i][0],int.Parse(data[i][2]),int.Parse(data[i][3]), int.Parse(data[i][4]), int.Parse(data[i][5]),int.Parse(data[i][6]),FPS);
			}
			
		}
	}

	public void AddClip(Texture tex, string name, int startframe, int endframe, int rows, int columns, int NumLoop, int fps) //Adds a new Clip with the given settings
	{
		if (tex != null)
		{
			var newAnimSprite = new SpriteClip(tex, name, startframe, endframe, rows, columns, NumLoop, fps);
			Animations.Add(newAnimSprite);
			
		}
		
		else Debug.LogWarning("Texture Empty");
	}

	public void RemoveClip(string name)//Removes a clip with the given name
	{
		Animations.RemoveAll(animationClip => animationClip.animName == name);
	}

	private IEnumerator SpriteAnimation(int firstFrame) //Animation script for time according to looping
	{
		var i = firstFrame;
		_isPlaying = true;
		// LoopTimes of 0 means loop forever; that branch never falls through, so
		// OnFinishedAnimation and the queue are reached only for a positive count.
		if (Animation.LoopTimes == 0) //Looping Forever
		{
			while (true) //Loops this animation clip forever
			{
				if (i > Animation.frames.Length - 1) //Reset animation loop
				{
					i = 0;
					// PlayStep goes out on every wrap back to frame 0, once per completed cycle.
					SendMessage("PlayStep", SendMessageOptions.DontRequireReceiver);
				}
				renderer.material.SetTexture("_MainTex", Animation.texture);
				renderer.material.SetTextureOffset("_MainTex", Animation.SetFrame(i).Value);
				renderer.material.SetTextureScale("_MainTex", Animation.SetFrame(i).Key * TilingFactor);
				// Delay per frame is Length / frame count, which is 1 / fps; for example 10 frames
				// at 20 fps gives 0.5 s / 10 = 0.05 s.
				yield return new WaitForSeconds(Animation.Length / Animation.frames.Length);
				i++;
			}
		}
		var loop = 0;
		while (loop < Animation.LoopTimes) //Loops the clip depending of the specified loop times
		{
			// The wrap step itself does not yield, so the frame after the last is never drawn and
			// the loop counter moves without a pause.
			if (i > Animation.frames.Length - 1) //Reset animation loop
			{
				i = 0;
				loop++;
				SendMessage("PlayStep", SendMessageOptions.DontRequireReceiver);
			}
			else //Code to play the animation
			{
				renderer.material.SetTexture("_MainTex", Animation.texture);
				renderer.material.SetTextureOffset("_MainTex", Animation.SetFrame(i).Value);
				renderer.material.SetTextureScale("_MainTex", Animation.SetFrame(i).Key * TilingFactor);
				yield return new WaitForSeconds(Animation.Length / Animation.frames.Length);
				i++;
				
			}
		}
		SendMessage("OnFinishedAnimation", Animation.animName,SendMessageOptions.DontRequireReceiver);
		_isPlaying = false;
		// A queued clip starts only after a finite clip finishes, and it is started by name, so a
		// removed name plays nothing.
		if(_animationQueue.Count > 0)
		{
			var anim = _animationQueue.Dequeue();
			Play(anim.animName);
		}
	}

	private IEnumerator TimeLineAnimation(SpriteClip[] timeline) //Animation that goes through a timeline
	{
		var z =0;
		while (z<timeline.Length)//Go through the timeline
		{
			var i = 0;
			var loop = 0;
			// A clip with LoopTimes of 0 is skipped entirely here, unlike SpriteAnimation where 0
			// means forever.
			while (loop < timeline[z].LoopTimes)//Loop this clip
			{
				if (i > timeline[z].frames.Length - 1) //Reset animation loop
				{
					i = 0;
					loop++;
				}
				 renderer.material.SetTexture("_MainTex", timeline[z].texture);
                 renderer.material.SetTextureOffset("_MainTex", timeline[z].SetFrame(i).Value);
                 // TilingFactor is not applied on the timeline path, unlike SpriteAnimation.
                 renderer.material.SetTextureScale("_MainTex", timeline[z].SetFrame(i).Key);
                 yield return new WaitForSeconds(timeline[z].Length / timeline[z].frames.Length);
                 i++;
			}
			z++;
		}
		SendMessage("OnFinished", SendMessageOptions.DontRequireReceiver);
	}

	private void CreateMaterial()//Creates a new material
	{
		//if there isn't a material create one.
		if (renderer.material == null)
		{
			renderer.material = new Material(Shader.Find("Particles/Alpha Blended"));
		}
		// The first texture and frame 0 are shown at once so the object is not blank before any
		// clip plays.
		renderer.material.SetTexture("_MainTex", texture[0]);
		renderer.material.SetTextureOffset("_MainTex", Animation.SetFrame(0).Value);
		renderer.material.SetTextureScale("_MainTex", Animation.SetFrame(0).Key);

	}

	private void Update()
	{	//Billboards the animation
		if(IsBillboarded)
			if(Camera.mainCamera) transform.LookAt(Camera.mainCamera.transform.position ,Vector3.up);
	}

	public bool IsPlaying()
	{
		return _isPlaying;
	}
}

public class SpriteClip//Class representing a sprite animation clip
{
	public Texture texture;//which image is the current sprite is dealing with?
	public string animName;//which amimation is currently selected
	public int[] frames;//Animation frames //what frames belong to this clip
	public int LoopTimes;//number of times to loop this clip
	public float Length;//how long this animation lasts
	public int Width; //the width of the texture
	private int Height;//the height of the texture
	private int Rows;//Amount of rows to the spritesheet
	private int Columns;//Amounts of Columns in the sprite sheet
	private int Offset; //Which frame to start with
	public bool Random = false;//should the animations be played in random order

	public SpriteClip(Texture tex, string name, int startframe, int endframe, int rows, int columns, int numloops,int fps)
	{
		texture = tex;
		animName = name;
		LoopTimes = numloops;
		Rows = rows;
		Columns = columns;
		Width = tex.width;
		Height = tex.height;
		Offset = startframe;
		// The frame count includes both ends: start 4, end 7 gives 4 frames.
		frames = new int[endframe-startframe+1];//Create a new frame array
		for (var i = 0; i < frames.Length; i++)
		{
			// The inner loop stops one short of endframe, so every entry ends up as endframe - 1;
			// SetFrame uses only the index plus Offset, not these values.
			for(var j = startframe; j<endframe; j++)
			{
				frames[i] = j;
			}
		}
			
		// Length is in seconds: 12 frames at 24 fps gives 0.5 s. An fps of 0 makes it infinite.
		Length = frames.Length/(float) fps; //How long will this animation clip last
		Random = false; //not played in random order

	}

	public KeyValuePair<Vector2, Vector2> SetFrame(int currentframe)
	{
		// Key is the size of one cell in UV space: 4 columns and 2 rows gives (0.25, 0.5).
		var offset = new Vector2(1/(float)Columns,1/(float)Rows); //Spritesheet offset
		var frameX = (currentframe + Offset) % Columns;//which X frame are we dealing with
		// Cells are counted left to right, then top to bottom, so frameY is subtracted from the
		// top because UV y starts at the bottom.
		var frameY = (int)((currentframe + Offset)/(float)Columns);//which Y frame are we dealing with
		// Example with 4 columns, 2 rows and absolute frame 5: frameX 1, frameY 1, so the offset
		// is (0.25, 1 - 0.5 - 0.5) = (0.25, 0).
		var offset2 = new Vector2(frameX*offset.x, 1-offset.y - (frameY*offset.y)); //Vector2 to return
		return new KeyValuePair<Vector2, Vector2>(offset, offset2);
	}

	public void SetFPS(int fps)
	{
		Length = frames.Length / (float)fps; //How long will this animation clip last
	}
}
