// Stand-in for Unity's built-in components (UnityEngine): camera, renderers, audio, animator, particles and
// 2D/3D physics. Nothing is drawn or heard: they keep the state the scripts set and read.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60, aspect = 16f / 9f, orthographicSize = 5;
		public Rect rect = new Rect(0, 0, 1, 1);
		/// <summary>
		/// Falls back to any camera when none is tagged MainCamera, whereas Unity's Camera.main
		/// gives null then.
		/// </summary>
		public static Camera main { get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera") ?? Object.FindObjectOfType<Camera>(); } }

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 l = p - transform.position;
			// Uses a fixed 100 pixels per world unit about the screen centre and ignores rotation,
			// field of view and orthographic size, unlike Unity's camera projection.
			return new Vector3(Screen.width / 2f + l.x * 100, Screen.height / 2f + l.y * 100, -l.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			return transform.position + new Vector3((p.x - Screen.width / 2f) / 100, (p.y - Screen.height / 2f) / 100, p.z);
		}

		public Ray ScreenPointToRay(Vector3 p)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, 0)), transform.forward);
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material();
		public int sortingOrder;
		public string sortingLayerName = "Default";
		public Bounds bounds;
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class MeshRenderer : Renderer {}

	public class AudioListener : Behaviour
	{
		public static float volume = 1;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public bool loop, mute, playOnAwake, ignoreListenerVolume, ignoreListenerPause;
		bool _playing;
		public bool isPlaying { get { return _playing; } }

		public void Play()
		{
			// isPlaying then stays true until Stop, while in Unity it turns false when a
			// non-looping clip ends.
			_playing = clip != null;
		}

		public void Stop()
		{
			_playing = false;
		}

		public void PlayOneShot(AudioClip c) {}
		public void PlayOneShot(AudioClip c, float v) {}
	}

	public struct AnimatorStateInfo {}

	public class Animator : Behaviour
	{
		public float speed = 1;
		public Dictionary<string, object> parameters = new Dictionary<string, object>();
		public void SetTrigger(string n) {}

		public void SetFloat(string n, float v)
		{
			parameters[n] = v;
		}

		public void Play(string state) {}
		public void StartPlayback() {}
		public void Play(string state, int layer, float time) {}
	}

	public abstract class StateMachineBehaviour
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {}
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {}
	}

	/// <summary>A particle system that plays for its duration; it shows nothing.</summary>
	public class ParticleSystem : Component
	{
		public float duration = 1;
		public bool loop, playOnAwake = true;
		float _until = -1;
		public bool isPlaying { get { return _until >= Time.time || (loop && _until >= 0); } }

		public bool IsAlive()
		{
			return isPlaying;
		}

		public bool IsAlive(bool withChildren)
		{
			return isPlaying;
		}

		public void Play()
		{
			_until = Time.time + duration;
		}

		public void Play(bool withChildren)
		{
			Play();
			if (withChildren)
			{
				foreach (var p in GetComponentsInChildren<ParticleSystem>())
				{
					if (p != this)
					{
						p.Play();
					}
				}
			}
		}

		public void Stop()
		{
			_until = -1;
		}

		public void Clear() {}
	}

	public struct Ray
	{
		public Vector3 origin, direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction.normalized;
		}

		public Vector3 GetPoint(float d)
		{
			return origin + direction * d;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public struct Plane
	{
		public Vector3 normal;
		public float distance;

		public Plane(Vector3 normal, Vector3 point)
		{
			this.normal = normal.normalized;
			distance = -Vector3.Dot(this.normal, point);
		}

		public bool Raycast(Ray ray, out float enter)
		{
			float d = Vector3.Dot(ray.direction, normal);
			if (Mathf.Approximately(d, 0))
			{
				enter = 0;
				return false;
			}
			enter = -(Vector3.Dot(ray.origin, normal) + distance) / d;
			return enter > 0;
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one, center;
	}

	public class Collider2D : Component
	{
		public bool enabled = true;
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hit)
		{
			// Never hits anything in this stub; Unity tests the ray against the scene's colliders.
			hit = new RaycastHit();
			return false;
		}

		public static bool Raycast(Ray ray, out RaycastHit hit, float distance)
		{
			hit = new RaycastHit();
			return false;
		}

		public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int mask)
		{
			hit = new RaycastHit();
			return false;
		}
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public bool isKinematic;
	}

	public class Collision2D
	{
		public GameObject gameObject;
		public Collider2D collider;
		public Transform transform { get { return gameObject == null ? null : gameObject.transform; } }
	}
}
