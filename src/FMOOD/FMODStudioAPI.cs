/*
 * Loads a sound event project: EventSystem opens an XML file, finds the project element and hands
 * it to Node.ReadElement, which builds the EventProject tree. Several EventSystem methods only
 * return OK without doing any work. The file also holds internal helpers: a float range, a
 * two-source blender that turns a position in a range into crossfade weights, and a factory that
 * adds components to new or existing GameObjects.
 */
using UnityEngine;

using System;
using System.IO;
using System.Linq;

using System.Xml;




/// Stand-in sound event API ///

namespace FMOOD
{
    public class EventSystem
    {
        private EventSystem() { }

        public static Result Create(out EventSystem eventSystem)
        {
            eventSystem = new EventSystem();
            return Result.OK;
        }
        
        /// <summary>
        /// The true flag makes any call a compile error; per-event updates go through Event.Update
        /// instead.
        /// </summary>
        [Obsolete("use Result Event.Update() instead", true)]
        public Result Update()
        {
            return Result.OK;
        }

        public Result Init()
        {
            return Result.OK;
        }
        
        public Result SetMediaPath(string path)
        {
            return Result.OK;
        }

		/// <summary>
		/// Reads nodes until the first element named project and parses it. Other elements are
		/// skipped together with their subtrees, so a project nested inside another element is not
		/// found. If no project is found, the out value is null but the result is still OK. The
		/// reader is disposed on every path, including the early return.
		/// </summary>
		public Result Load(string filename, out EventProject project)
		{
			using ( XmlReader rdr = XmlReader.Create( filename ) )
			{
				while(rdr.Read())
                {
                    switch (rdr.NodeType)
                    {
                        case XmlNodeType.Element:

                            switch (rdr.Name)
                            {
                                case "project":

                                    project = Node<EventProject>.ReadElement<EventProject>(rdr, null);
                                    return Result.OK;

                                default:
                                    rdr.Skip();
                                    break;
                            }

                            break;
                        default:
                            break;
                    }
				}
			}
			
			project = null;
			return Result.OK;
		}
        
        /// <summary>
        /// Always yields null with OK; events are obtained from EventProject.GetEvent.
        /// </summary>
        public Result GetEvent(string name, out Event e)
        {
        	e = null;
        	return Result.OK;
        }
    }
}


namespace FMOOD.Internal
{
	[Serializable]
	struct Range {
		public float from;
		public float to;


		public Range(float from, float to) {
			this.from = from;
			this.to = to;
		}

		public override string ToString() {
			return "(" + from + "," + to + ")";
		}
	}

    class Blender 
    {
        public enum BlendFunction
        {
        none,
        linear,
        };
        

        public BlendFunction blendFunction = BlendFunction.linear;

        public Blender() { }


        /// <summary>
        /// sourceA and sourceB are the weights for the two sources. With none, or any unrecognised
        /// function, all the weight goes to sourceB.
        /// </summary>
        public void Blend(float position, Range range, out float sourceA, out float sourceB)
        {
            sourceA = 0;
            sourceB = 0;

            switch (blendFunction)
            {

                case BlendFunction.linear:
                    BlendLinear(position, range, out sourceA, out sourceB);
                    break;

                case BlendFunction.none:
                default:
                    sourceA = 0.0f;
                    sourceB = 1.0f;
                    break;
            }
        }

        /// <summary>
        /// Example: range (0,10) with position 2.5 gives b = 0.25, so sourceA is 0.75 and sourceB
        /// is 0.25. Position 12 clamps to b = 1, giving 0 and 1.
        /// </summary>
        private static void BlendLinear(float position, Range range, out float sourceA, out float sourceB)
        {
            // segment [from, to] is mapped to [0, 1]
            float s = position - range.from;
            float d = range.to - range.from;
            
            // fraction of segment where position occurs
            float b = s / d;

            // clamp value to [0, 1]
            b = Mathf.Max(0f, Mathf.Min(1f, b));

            // weights have to be additive
            sourceA = 1f - b;
            sourceB = b;
        }
    }

    class Helper : MonoSingleton<Helper>
    {
        public static T Create<T>()
            where T : Component
        {
            return Create<T>(null, typeof(T).Name);
        }

        public static T Create<T>(string name)
            where T : Component
        {
            return Create<T>(null, name);
        }

        /// <summary>
        /// Both other overloads end up here. With no GameObject a new one is created, named after
        /// name or, if that is null, after the type. When an object is given, name is ignored and
        /// the component is added to it.
        /// </summary>
        public static T Create<T>(GameObject gameObject, string name = null)
            where T : Component
        {
            if (gameObject == null) {
                gameObject = new GameObject(name ?? typeof(T).Name);
            }

            return gameObject.AddComponent<T>();
        }

        public static void Destroy(Component component)
        {
        }
    }
}
