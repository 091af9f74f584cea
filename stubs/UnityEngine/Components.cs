// Stand-in for UnityEngine (Unity engine): built-in components and assets that only hold their values (no renderer,
// no audio), plus the plain sphere physics bodies.

namespace UnityEngine
{
    /// <summary>Each step its transform moves by velocity * deltaTime unless kinematic; no gravity.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
    }

    /// <summary>A sphere of <see cref="radius"/> (stand-in field) around its position, scaled by the largest lossy scale
    /// component.</summary>
    public class Collider : Component
    {
        public bool isTrigger;
        public float radius = 0.5f;
        public Rigidbody attachedRigidbody => gameObject.GetComponentInParent<Rigidbody>();

        internal float WorldRadius
        {
            get { var s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
        }
    }

    /// <summary>What OnCollisionEnter gets: the other collider's body's (else its own) transform.</summary>
    public class Collision
    {
        internal Collision(Collider other)
        {
            var body = other.attachedRigidbody;
            transform = body is null ? other.transform : body.transform;
        }

        public Transform transform { get; }
    }

    public class Font : Object
    {
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
        public Texture mainTexture;
    }

    public class Renderer : Component
    {
        Material mat;
        public Material material { get => mat ??= new Material { name = name + " (Instance)" }; set => mat = value; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class AudioClip : Object
    {
    }

    /// <summary>No sound: Play only sets isPlaying.</summary>
    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public AudioClip clip;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }

    public class Camera : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    /// <summary>No particles: holds the module values the scripts read and write.</summary>
    public class ParticleSystem : Component
    {
        public bool emissionEnabled = true;
        public float speedModifierMultiplier = 1f;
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
            public float speedModifierMultiplier { get => system.speedModifierMultiplier; set => system.speedModifierMultiplier = value; }
        }
    }
}
