// Stand-in for UnityEngine (Unity engine): built-in components and assets that only hold their values (no renderer,
// no audio), plus the plain sphere physics bodies.
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    /// <summary>Each step its transform moves by velocity * deltaTime (and turns by angularVelocity) unless kinematic;
    /// no gravity.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool isKinematic, useGravity = true;
        public float mass = 1f;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void MovePosition(Vector3 p) => transform.position = p;
        public void MoveRotation(Quaternion r) => transform.rotation = r;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            var dt = Time.fixedDeltaTime;
            velocity += mode == ForceMode.Force ? force * dt / mass : mode == ForceMode.Acceleration ? force * dt : mode == ForceMode.Impulse ? force / mass : force;
        }
    }

    /// <summary>A sphere of <see cref="radius"/> (stand-in field) around <see cref="center"/>, scaled by the largest
    /// lossy scale component.</summary>
    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        public float radius = 0.5f;
        public Vector3 center;
        public Rigidbody attachedRigidbody => gameObject.GetComponentInParent<Rigidbody>();
        internal Vector3 WorldCenter => transform.TransformPoint(center);

        internal float WorldRadius
        {
            get { var s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
        }
    }

    /// <summary>What OnCollisionEnter gets: the other collider, and its body's (else its own) transform.</summary>
    public class Collision
    {
        internal Collision(Collider other)
        {
            collider = other;
            rigidbody = other.attachedRigidbody;
            transform = rigidbody is null ? other.transform : rigidbody.transform;
            relativeVelocity = rigidbody is null ? Vector3.zero : rigidbody.velocity;
        }

        public Collider collider { get; }
        public Rigidbody rigidbody { get; }
        public Transform transform { get; }
        public GameObject gameObject => transform.gameObject;
        public Vector3 relativeVelocity { get; }
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        internal Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
    }

    public class Material : Object
    {
        public Texture mainTexture;
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material mat;
        public Material material { get => mat ??= new Material { name = name + " (Instance)" }; set => mat = value; }
        public Material sharedMaterial { get => material; set => mat = value; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class AudioClip : Object
    {
        /// <summary>Seconds (stand-in field).</summary>
        public float length = 1f;
    }

    /// <summary>No sound: Play/Stop only set isPlaying.</summary>
    public class AudioSource : Behaviour
    {
        public float volume = 1f, pitch = 1f;
        public AudioClip clip;
        public bool loop, mute, playOnAwake = true;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
        public void UnPause() => isPlaying = true;
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, orthographicSize = 5f;
        public bool orthographic;
        public Color backgroundColor = Color.black;

        /// <summary>The first active camera tagged "MainCamera", else the first active camera.</summary>
        public static Camera main
        {
            get
            {
                var all = FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).ToArray();
                return all.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? all.FirstOrDefault();
            }
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true, ignoreParentGroups;
    }

    /// <summary>No particles: holds the module values the scripts read and write.</summary>
    public class ParticleSystem : Component
    {
        public bool emissionEnabled = true, velocityOverLifetimeEnabled;
        public float speedModifierMultiplier = 1f;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
        public void Clear() { }
        public EmissionModule emission => new EmissionModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem system;
            internal VelocityOverLifetimeModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get => system.velocityOverLifetimeEnabled; set => system.velocityOverLifetimeEnabled = value; }
            public float speedModifierMultiplier { get => system.speedModifierMultiplier; set => system.speedModifierMultiplier = value; }
        }
    }
}
