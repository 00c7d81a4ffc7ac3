using System;
using System.Collections.Generic;
using System.Drawing;

namespace EltaDor.SmoothUI.Utility
{
    /// <summary>
    /// Represente a helper class to share single resources between multiple objects
    /// </summary>
    public class SharedResources : IDisposable
    {
        /// <summary>
        /// The instance is created on first access and shared by every control in the process.
        /// </summary>
        static SharedResources instance;
        Dictionary<string, Bitmap> images;

        /// <summary>
        /// Default constructor
        /// </summary>
        private SharedResources()
        {
            images = new Dictionary<string, Bitmap>();
        }

        /// <summary>
        /// Gets the shared resources singleton instance
        /// </summary>
        public static SharedResources Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SharedResources();
                }
                return instance;
            }
        }

        /// <summary>
        /// Gets or sets the image with the specified ID
        /// </summary>
        /// <param name="ImageID">An ID (IDs usualy have this format "ClassName,Size")</param>
        /// <param name="Width">Width of the image</param>
        /// <param name="Height">Height of the image</param>
        public Bitmap this[string ImageID, int Width, int Height]
        {
            get
            {
                // The key is "ID,Width,Height", for example "GlossyBlue,240,49", so each size gets
                // its own bitmap.
                string ID = ImageID + "," + Width + "," + Height;
                return this[ID];
            }
            set
            {
                string ID = ImageID + "," + Width + "," + Height;
                this[ID] = value;
            }
        }

        /// <summary>
        /// Gets or sets the image with the specified ID
        /// </summary>
        /// <param name="ImageID">An ID (IDs usualy have this format "ClassName,Size")</param>
        public Bitmap this[string ImageID]
        {
            get
            {
                Bitmap ret;
                // A missing key returns null, which callers read as "not cached yet".
                if (images.TryGetValue(ImageID, out ret)) return ret;
                return null;
            }
            set
            {
                // Replacing an entry does not dispose the previous bitmap. Returned bitmaps are
                // shared and callers must not dispose them.
                if (images.ContainsKey(ImageID))
                {
                    images[ImageID] = value;
                }
                else
                {
                    images.Add(ImageID, value);
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        protected virtual void Dispose(bool disposing)
        {
            // Disposes every cached bitmap, including ones controls may still be drawing.
            foreach (KeyValuePair<string, Bitmap> image in images)
            {
                if (image.Value != null)
                    image.Value.Dispose();
            }
        }

        /// <summary>
        /// Descrutor
        /// </summary>
        ~SharedResources()
        {
            Dispose(false);
        }
    }
}
