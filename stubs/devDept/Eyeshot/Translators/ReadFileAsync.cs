// Stand-in for devDept.Eyeshot.Translators.ReadFileAsync (outside library not served by any registry): the base of the file readers: the entities, layers, blocks and materials read, a log, and adding them to a scene.
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot.Translators
{

    public abstract class ReadFileAsync : WorkUnit
    {
        /// <summary>The layer the readers put entities on when the file has no layers of its own.</summary>
        protected const string DefaultLayerName = "Default";

        private readonly Stream _stream;

        protected ReadFileAsync(string fileName)
        {
            FileName = fileName;
            Layers = new LayerKeyedCollection();
            Blocks = new BlockKeyedCollection();
            Materials = new MaterialKeyedCollection();
            Log = string.Empty;
        }

        protected ReadFileAsync(Stream stream)
            : this((string)null)
        {
            _stream = stream;
        }

        public string FileName { get; }

        /// <summary>The entities read; null until the file is read.</summary>
        public Entity[] Entities { get; protected set; }

        public LayerKeyedCollection Layers { get; }

        public BlockKeyedCollection Blocks { get; }

        public MaterialKeyedCollection Materials { get; }

        public string Log { get; protected set; }

    /// <summary>Whether the file was read.</summary>
    public bool Result { get; protected set; }

        /// <summary>The stream to read: the one given, or the file opened for reading.</summary>
        protected Stream OpenStream()
        {
            return _stream ?? File.OpenRead(FileName);
        }

        /// <summary>Puts every entity on the default layer, which is added to Layers.</summary>
        protected void PutOnDefaultLayer()
        {
            if (!Layers.Contains(DefaultLayerName))
                Layers.Add(new Layer(DefaultLayerName));
            foreach (Entity entity in Entities)
                entity.LayerName = DefaultLayerName;
        }

        /// <summary>Turns everything read by an angle (radians) about the X axis.</summary>
        public void RotateEverythingAroundX(double angle)
        {
            var rotation = new Rotation(angle, Vector3D.AxisX);
            foreach (Entity entity in Entities)
                entity.TransformBy(rotation);
            foreach (Block block in Blocks)
                foreach (Entity entity in block.Entities)
                    entity.TransformBy(rotation);
        }

        /// <summary>
        /// Adds what was read to a scene: the layers, blocks and materials it lacks, then the entities
        /// (on the given layer when one is named, moved by the given transformation when there is one).
        /// </summary>
        public void AddToScene(Environment environment, string layerName, bool selectEntities, Transformation transformation)
        {
            foreach (Layer layer in Layers.Where(l => !environment.Layers.Contains(l.Name)).ToList())
                environment.Layers.Add(layer);
            foreach (Block block in Blocks.Where(b => !environment.Blocks.Contains(b.Name)).ToList())
                environment.Blocks.Add(block);
            foreach (var material in Materials.Where(m => !environment.Materials.Contains(m.Name)).ToList())
                environment.Materials.Add(material);
            if (Entities == null)
                return;
            foreach (Entity entity in Entities)
            {
                if (layerName != null)
                    entity.LayerName = layerName;
                if (transformation != null)
                    entity.TransformBy(transformation);
                entity.Selected = selectEntities;
                environment.Entities.Add(entity);
            }
        }
    }
}
