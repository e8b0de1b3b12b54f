using UnityEngine;
using System.Collections;

// Summary : Bottle -> NPC , Bottle
public class Bottle : MonoBehaviour {
	private Sprite sprite;
	public bool isHit = false;//aim : attackCollisionBool컴포넌트에 의해 attack되면 true로 바뀜
	void Start() {

		sprite = this.gameObject.GetComponent<Sprite> ();
		sprite.SetUp ();

		StartCoroutine (Idle ());
	}
	//Idle Animation 기본 상태로 멈추어 있는 상태의 애니메이션 subsprite 이용
	IEnumerator Idle() {
		
		// Polls once per wait until isHit turns true; if it never does, the coroutine keeps
		// waiting and Hit and the sound never run.
		while (!isHit) {
			yield return new WaitForSeconds (Time.deltaTime);
		}
		Hit();
		// The sound plays 0.2 seconds after the hit animation starts.
		yield return new WaitForSeconds (0.2f);
		AudioManager.SetAudioPlay (Camera.mainCamera.gameObject, Resources.Load ("Audio/SFX/Battle FX/Impacts/Neutral/BreakBottle") as AudioClip, 1, false, 1);
	}
	void Hit(){
		sprite.Play ("Hit");
		Debug.Log ("Destroyed");
	}
}
