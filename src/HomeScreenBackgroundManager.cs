using UnityEngine;
using System.Collections;
using System.Collections.Generic;


	public class HomeScreenBackgroundManager : Singleton<HomeScreenBackgroundManager> {

		[Header("3D Background")]
		public GameObject 	homeScreenCamera;
		public GameObject 	homeScreenBackground;
		public Transform 	skyboxCameraTransform;
		public GameObject	newStarredBackground;
		public GameObject 	newStarredBackgroundStars;
		public GameObject	newStarredBackgroundPurple;
		public GameObject	newStarredBackgroundPurpleBottom;
		private Material newStarredBackgroundStarsMaterial;
		private Material newStarredBackgroundPurpleMaterial;
		private Material newStarredBackgroundPurpleBottomMaterial;
		private Color newStarredBackgroundStarsTint;
		private Color newStarredBackgroundPurpleTint;
			
		[Header("Tents")]
		public Transform		tents;
		public Transform		tentsZoomedInPosition;
		Vector3 				tentsStartPos;
		Vector3 				tentsEndPos;
		
		[Header("Wave Animation")]
		public Transform			frontWave;
		public Transform[]					waves;
		public float						waveMoveTime;
		private Vector3			waveStartPos;
		private Vector3			waveEndPos;
		private float[]			waveTimer;
		public AnimationCurve	waveMotionCurve;
		
		Vector3					frontWaveStartPos;
		Vector3					waveDropPos;

		[Header("Mandala Animation")]
		public GameObject		mandala;
		public Transform[]		mandalaRings;
		public float[]			mandalaRingTurnSpeed;
		
		[Header("Zoom In/Out Animation")]
		public float			cameraZoomInTime;
		public AnimationCurve	cameraZoomInCurve;
		public AnimationCurve	cameraZoomOutCurve;
		
		public float			waveDropTime;
		public float			waveDropDelay;
		public float			waveRiseTime;
		public float			waveRiseDelay;
		public AnimationCurve	waveDropCurve;
		public AnimationCurve	waveRiseCurve;
		
		public float		delayBeforeBattleStart;
		
		public enum State {
			None,
			Home,
			Battle
		}
		private State state = State.Home;
		
		private float waveMoveRate = 1.0f;

		[Range(0.1f, 1f)]
		public float fadeSpeed = 1f;
	
		
		
		void Awake() {

			waveStartPos = waves[0].localPosition;
			waveEndPos = waves[waves.Length - 1].localPosition;
			waveDropPos = waveEndPos - new Vector3(0.0f, 75.0f);
			
			frontWaveStartPos = frontWave.localPosition;
			
			waveTimer = new float[waves.Length];
			ResetWaveTimers();
			
			tentsStartPos = tents.localPosition;
			tentsEndPos = tentsZoomedInPosition.localPosition;
			
		}

		void Start() {

			if(skyboxCameraTransform != null) {
				skyboxCameraTransform.gameObject.SetActive(true);

				#if !UNITY_EDITOR
				Input.gyro.enabled = true;
				#endif

			}

			newStarredBackgroundStarsMaterial = newStarredBackgroundStars.GetComponent<Renderer>().material;
			newStarredBackgroundPurpleMaterial = newStarredBackgroundPurple.GetComponent<Renderer>().material;
			newStarredBackgroundPurpleBottomMaterial = newStarredBackgroundPurpleBottom.GetComponent<Renderer>().material;
			newStarredBackgroundStarsTint = newStarredBackgroundStarsMaterial.color;
			newStarredBackgroundPurpleTint = newStarredBackgroundPurpleMaterial.color;
		}
			
		
		void Update() {

			if(mandala.activeSelf) {
				for(int i = 0; i < mandalaRings.Length; i++) {
					mandalaRings[i].Rotate(0.0f,  mandalaRingTurnSpeed[i] * Time.deltaTime, 0.0f);
				}
			}
		}

		
		public void ShowHomeScreenBackground(bool show) {
			homeScreenCamera.SetActive(show);
			homeScreenBackground.SetActive(show);
		}
		
		void ResetWaveTimers() {

			for(int i = 0; i < waves.Length; i++) {
				waveTimer[i] = ((float)i / waves.Length) * waveMoveTime;
			}
		}
		
		public bool ZoomIntoBattle() {
			if(this.state != State.Battle) {
				StartCoroutine(ZoomIntoBattleAnim());
				return true;
			}
			return false;
		}

		IEnumerator ZoomIntoBattleAnim() {
			this.state = State.None;

			mandala.SetActive(true);

			StartCoroutine(Auto.MoveTo(tents, tentsEndPos, cameraZoomInTime, new Easer(cameraZoomInCurve.Evaluate)));

			yield return new WaitForSeconds(waveDropDelay);
			
			// Sort waves into order of distance from their end position
			List<Transform> wavesToDrop = new List<Transform>(waves);
			wavesToDrop.Sort(delegate(Transform a, Transform b) {
				return Vector3.Distance(b.localPosition, waveEndPos).CompareTo(Vector3.Distance(a.localPosition, waveEndPos));
			});

			StartCoroutine(Auto.MoveTo(frontWave, waveDropPos, waveDropTime, new Easer(waveDropCurve.Evaluate)));

			for(int i = wavesToDrop.Count - 1; i >= 0; i--) {
				StartCoroutine(Auto.MoveTo(wavesToDrop[i], waveDropPos, waveDropTime, new Easer(waveDropCurve.Evaluate)));
				yield return new WaitForSeconds(waveDropDelay / (i + 1));
			}
			
			yield return new WaitForSeconds(waveDropTime - waveDropDelay);

			tents.gameObject.SetActive(false);
			for(int i = 0; i < wavesToDrop.Count; i++) {
				wavesToDrop[i].gameObject.SetActive(false);
			}

			this.state = State.Battle;
			StartCoroutine(newStarredBackgroundAlphaFadeOut());
		}
		
		
		public bool ZoomIntoHome() {
			if(this.state != State.Home) {
				StartCoroutine(ZoomIntoHomeAnim());
				return true;
			}
			return false;
		}

		IEnumerator ZoomIntoHomeAnim() {
			StartCoroutine(newStarredBackgroundAlphaFadeIn());
			this.state = State.None;
			
			StartCoroutine(Auto.MoveTo(frontWave, frontWaveStartPos, waveDropTime, new Easer(waveRiseCurve.Evaluate)));
			
			ResetWaveTimers();
			for(int i = 0; i < waves.Length; i++) {
				waves[i].gameObject.SetActive(true);

				Vector3 newPos = Vector3.Lerp(waveStartPos, waveEndPos, waveMotionCurve.Evaluate(waveTimer[i] / waveMoveTime));
				StartCoroutine(Auto.MoveTo(waves[i], newPos, waveRiseTime, new Easer(waveRiseCurve.Evaluate)));
				yield return new WaitForSeconds(waveRiseDelay - (waveRiseDelay / (i + 1)));
			}
			
			yield return new WaitForSeconds(waveDropDelay);

			tents.gameObject.SetActive(true);

			yield return StartCoroutine(Auto.MoveTo(tents, tentsStartPos, cameraZoomInTime, new Easer(cameraZoomOutCurve.Evaluate)));
			
			waveMoveRate = 0.0f;

			mandala.SetActive(false);
			state = State.Home;
		}

		IEnumerator newStarredBackgroundAlphaFadeOut () {
			float alpha = 1.0f;

			while (alpha > 0) {
				alpha -= fadeSpeed * Time.deltaTime;

				newStarredBackgroundStarsMaterial.color = new Color(newStarredBackgroundStarsTint.r, newStarredBackgroundStarsTint.g, newStarredBackgroundStarsTint.b, alpha);
				newStarredBackgroundPurpleMaterial.color = new Color(newStarredBackgroundPurpleTint.r, newStarredBackgroundPurpleTint.g, newStarredBackgroundPurpleTint.b, alpha);
				newStarredBackgroundPurpleBottomMaterial.color = new Color(newStarredBackgroundPurpleTint.r, newStarredBackgroundPurpleTint.g, newStarredBackgroundPurpleTint.b, alpha);
				
				yield return null;
			}
		}

		IEnumerator newStarredBackgroundAlphaFadeIn () {
			float alpha = 0;

			while (alpha < 1.0f) {
				alpha += fadeSpeed * Time.deltaTime;

				newStarredBackgroundStarsMaterial.color = new Color(newStarredBackgroundStarsTint.r, newStarredBackgroundStarsTint.g, newStarredBackgroundStarsTint.b, alpha);
				newStarredBackgroundPurpleMaterial.color = new Color(newStarredBackgroundPurpleTint.r, newStarredBackgroundPurpleTint.g, newStarredBackgroundPurpleTint.b, alpha);
				newStarredBackgroundPurpleBottomMaterial.color = new Color(newStarredBackgroundPurpleTint.r, newStarredBackgroundPurpleTint.g, newStarredBackgroundPurpleTint.b, alpha);
				
				yield return null;
			}
		}
		
	}
