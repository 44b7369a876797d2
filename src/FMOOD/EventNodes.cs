/*
 * Object model for a sound event project parsed from XML: a project holds nested event groups,
 * groups hold events, and events hold layers and named parameters. Each node type supplies an
 * element parser that Node.ReadElement calls once per child element, so parsing recurses down the
 * tree with the owning project passed along. Slash-separated paths are resolved by walking the
 * group dictionaries, and the project hands out clones so each caller gets its own parameter
 * values and layers. An envelope maps a parameter value to a volume through a piecewise-linear
 * curve and must be bound to an event through Setup before its volume is read.
 */
using System;

using System.Collections.Generic;

namespace FMOOD
{
	/// <summary>
	/// Named curve over one event parameter. Points are expected in ascending x order, because
	/// volume uses the first segment that contains the value.
	/// </summary>
	public class Envelope : Node<Envelope>
	{
		public String name;
		public String dspName;
		public String parameterName;
		public String controlParamterName;
		/// <summary>
		/// Bound by Setup using controlParamterName; volume dereferences it, so Setup must run
		/// first.
		/// </summary>
		public EventParameter controlParameter;
		
		struct Point 
		{
		   public float x;
		   public float y;
		   /// <summary>
		   /// c1 and c2 are parsed and stored, but volume does not use them.
		   /// </summary>
		   public float c1;
		   public float c2;
		};
		
		List<Point> points = new List<Point>();
		
		/// <summary>
		/// The clone shares the same points list rather than copying it, and controlParameter is
		/// left unset, so the clone needs its own Setup call. Setup only appends when the last x is
		/// below 1, so repeated Setup calls on the shared list add at most one point.
		/// </summary>
		internal Envelope Clone()
		{
			var ret = new Envelope();
			ret.name = name;
			ret.dspName = dspName;
			ret.parameterName = parameterName;
			ret.controlParamterName = controlParamterName;
			ret.points = points;
			return ret;
		}
		
		/// <summary>
		/// Finds the first segment whose x range contains the parameter value and interpolates y
		/// across it. Example: points (0,0), (0.5,1), (1,1) with value 0.25 give t = 0.5 and volume
		/// 0.5. With fewer than two points, or a value outside every segment, the result is 1.
		/// </summary>
		public float volume
		{
			get
			{
				var parameterValue = controlParameter.value;
				
				for(int i = 0; i < points.Count -1; ++i)
				{
					var x0 = points[i].x;
					var x1 = points[i + 1].x;
					
					if(x0 <= parameterValue && parameterValue <= x1)
					{
						// compute value linearly 
						return UnityEngine.Mathf.Lerp(points[i].y, points[i+1].y, (parameterValue - x0) / (x1 - x0));
					}
				}
				
				return 1; // default value 
			}
		}

		internal void Setup(Event evnt)
		{			
			controlParameter = evnt.GetParameter(controlParamterName);
			
			// extend the curve to 1 so parameter values beyond the last
			// point get the same value as the last point
			if(points.Count > 0)
			{
				// Example: a last point at (0.8, 0.3) gets a copy at (1, 0.3), so values between
				// 0.8 and 1 stay at 0.3.
				var p0 = points[points.Count - 1];
				
				if(p0.x < 1)
				{
					AddPoint(1, p0.y, p0.c1, p0.c2);
				}
			}
		}
		
		public void AddPoint(float x, float y, float c1, float c2)
		{
			var p = new Point();
			p.x = x;
			p.y = y;
			p.c1 = c1;
			p.c2 = c2;
			
			points.Add(p);
		}
		
		internal override Node<Envelope>.ReadElementBody xmlElementParser
        {
            get
            {
                return (reader, project) =>
                {

                    switch (reader.Name)
                    {
                        case "name":
                            name = ExtractXMLStringContent(reader);
                            break;
                        case "dsp_name":
                            dspName = ExtractXMLStringContent(reader);
                            break;
                        case "parametername":
                            parameterName = ExtractXMLStringContent(reader);
                            break;
                        case "controlparameter":
                            controlParamterName = ExtractXMLStringContent(reader);
                            break;
						case "point":
							// Expects at least four comma-separated numbers in the order x, y, c1,
							// c2. They are read with the invariant culture, so '.' is always the
							// decimal point.
							var tokens = ExtractXMLStringContent(reader).Split(new Char [] {','});
							
							float x;
							float y;
							float c1;
							float c2;
							
							// unparsable values become 0
							float.TryParse(tokens[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x);
							float.TryParse(tokens[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y);
							float.TryParse(tokens[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out c1);
							float.TryParse(tokens[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out c2);
							
							AddPoint(x, y, c1, c2);
							
							break;
                        default:
                            // Unknown elements are skipped together with their whole subtree.
                            reader.Skip();
                            break;
                    }
                };
            }
        }
	}
	
	
	public class Event : Node<Event>
	{
        public String name;

        public float pan = 0f;
	    
	    public float volume = 1f;
	    
	    /// <summary>
	    /// Keyed by layer name; a duplicate name in the XML makes Dictionary.Add throw.
	    /// </summary>
	    public Dictionary<String, Layer> layers = new Dictionary<String, Layer>();
		
	    internal Dictionary<String, EventParameter> parameters = new Dictionary<String, EventParameter>();
		
		public bool enabled {get; private set;}
        
        public EventParameter GetParameter(String name)
        {
            Result _;

            return GetParameter(name, out _);
        }
        
        /// <summary>
        /// The result is always OK. An unknown name throws KeyNotFoundException from the dictionary
        /// lookup rather than returning a failure code.
        /// </summary>
        public EventParameter GetParameter(String name, out Result result)
		{
		    
		    result = Result.OK;

			return parameters[name];
		}
		
		/// <summary>
		/// Snapshot of the layers taken by Start. Update uses only this list, so Start must run
		/// first, and layers added later are not updated.
		/// </summary>
		private List<Layer> cachedLayers;
		
        /// <summary>
        /// Copies the event's current volume and pan into each layer before starting it, then marks
        /// the event enabled.
        /// </summary>
        public Result Start(UnityEngine.GameObject go = null)
		{
		    cachedLayers = new List<Layer>(layers.Values);
            
            for (int i = 0; i < cachedLayers.Count; ++i)
		    {
                cachedLayers[i].volume = volume;
                cachedLayers[i].pan = pan;

                cachedLayers[i].Start(go);
            }
			
			enabled = true;

            return Result.OK;
		}
		
        /// <summary>
        /// Pushes volume and pan again on every call, so changes to those fields reach the layers
        /// on the next Update.
        /// </summary>
        public Result Update()
		{
		    for (int i = 0; i < cachedLayers.Count; ++i)
		    {
                cachedLayers[i].volume = volume;
                cachedLayers[i].pan = pan;

                cachedLayers[i].Update();
            }
			
			return Result.OK;
		}

		/// <summary>
		/// Parameters and layers are cloned one by one, and each cloned layer's evnt is set to the
		/// new event. Name is copied, but pan, volume and enabled are not, so the clone starts with
		/// pan 0, volume 1 and disabled.
		/// </summary>
		public Event Clone()
		{
		  Event ret = new Event();

          ret.name = name;

          // Reusing the source comparer keeps key matching identical in the copy.
          ret.parameters = new Dictionary<string, EventParameter> (parameters.Count, parameters.Comparer);

          foreach(var e in parameters)
		    {
              var evtParameter = e.Value.Clone();

              ret.parameters.Add(e.Key, evtParameter);
		    }

          ret.layers = new Dictionary<string, Layer> (layers.Count, layers.Comparer);

          foreach(var e in layers)
          {
              var layer = e.Value.Clone() as Layer;

              layer.evnt = ret;

              ret.layers.Add(e.Key, layer);
          }

		  return ret;
		}

        internal override Node<Event>.ReadElementBody xmlElementParser
        {
            get
            {
                return (reader, project) =>
                {

                    switch (reader.Name)
                    {
                        case "name":
                            name = ExtractXMLStringContent(reader);
                            break;
                        case "layer":
                            var layer = ReadElement<Layer>(reader, project);
                            
                            layer.evnt = this;

                            layers.Add(layer.name, layer);
                            break;
                        case "parameter":
                            var parameter = ReadElement<EventParameter>(reader, project);
                            parameters.Add(parameter.name, parameter);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                };
            }
        }
	}
	
    public class EventParameter : Node<EventParameter>
    {
        public String name;

        public String rangeUnits;

        public float rangeMin;

        public float rangeMax = 1f;

		public bool primary;
		
		/// <summary>
		/// A runtime value that is not read from XML; it starts at 0 and Clone does not copy it.
		/// </summary>
		public float value;
		
        /// <summary>
        /// Copies the range settings but not value, so a cloned parameter starts at 0.
        /// </summary>
        internal EventParameter Clone()
        {
            var ret = new EventParameter();
            ret.name = name;
            ret.rangeUnits = rangeUnits;
            ret.rangeMin = rangeMin;
            ret.rangeMax = rangeMax;
            ret.primary = primary;
            return ret;
        }
		
        internal override Node<EventParameter>.ReadElementBody xmlElementParser
        {
            get
            {
                return (reader, project) =>
                {

                    switch (reader.Name)
                    {
                        case "name":
                            name = ExtractXMLStringContent(reader);
                            break;
                        case "rangeunits":
                            rangeUnits = ExtractXMLStringContent(reader);
                            break;
                        case "rangemax":
                             // On a parse failure TryParse writes 0, so an unreadable rangemax
                             // replaces the default of 1 with 0.
                             float.TryParse(ExtractXMLStringContent(reader), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out rangeMax);
                            break;
                        case "rangemin":
                            float.TryParse(ExtractXMLStringContent(reader), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out rangeMin);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                };
            }
        }
    }

    /// <summary>
    /// Tree node whose events and subgroups are keyed by name.
    /// </summary>
    public class EventGroup : Node<EventGroup>
    {
        public String name;

        internal Dictionary<String, Event> events = new Dictionary<String, Event>();
        
        internal Dictionary<String, EventGroup> eventgroups = new Dictionary<String, EventGroup>();

        /// <summary>
        /// Splits at the first '/' and recurses. Example: "a/b/c" looks up "a", then "b" inside it,
        /// then "c"; any missing segment throws KeyNotFoundException.
        /// </summary>
        public EventGroup GetGroup(string path)
        {
          int index = path.IndexOf('/');

          if (index == -1)
            {
                return eventgroups[path];
            }

          string left = path.Substring(0, index); // stop at '/'
          string right = path.Substring(index + 1);

            return eventgroups[left].GetGroup(right); // recurse on sub-piece (after '/')
        }

        /// <summary>
        /// Splits at the last '/'. For "a/b/e" it resolves group "a/b" and returns events["e"] from
        /// it, leaving no slash in the name. The stored event itself is returned, not a clone.
        /// </summary>
        public Event GetEvent(string path)
        {
            int slashLocation = path.LastIndexOf('/');

            if (slashLocation == -1)
            {
                return events[path];
            }

            string name = path.Substring(slashLocation + 1);

            path = path.Substring(0, slashLocation);

            return GetGroup(path).GetEvent(name);
        }

        internal override Node<EventGroup>.ReadElementBody xmlElementParser
        {
            get
            {
                return (reader, project) =>
                    {

                    switch (reader.Name)
                    {
                        case "name":
                            name = ExtractXMLStringContent(reader);
                            break;
                        case "event":
                            var evt = ReadElement<Event>(reader, project);

                            events.Add(evt.name, evt);
                            break;
                        case "eventgroup":
                            var group = ReadElement<EventGroup>(reader, project);
                            eventgroups.Add(group.name, group);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                };
            }
        }
    }
    
    public class EventProject : Node<EventProject>
    {
        public String name;

        internal Dictionary<String, EventGroup> eventgroups = new Dictionary<String, EventGroup>();

        internal Dictionary<String, SoundDefFolder> soundDefFolders = new Dictionary<String, SoundDefFolder>();

        public EventGroup GetGroup(string path)
        {
          int index = path.IndexOf('/');

          if (index == -1)
            {
                return eventgroups[path];
            }

          string left = path.Substring(0, index); // stop at '/'
          string right = path.Substring(index + 1);

            return eventgroups[left].GetGroup(right); // recurse on sub-piece (after '/');
        }
        
        // Everything after the last '/' is the event name, the rest is the group path.
        public Event GetEvent(string path)
        {
            // The path needs at least one '/', because with none Substring(0, -1) throws, so an
            // event cannot sit directly on the project. Example: "music/level/start" gives group
            // "music/level" and event "start".
            int dotLocation = path.LastIndexOf('/');

            string name = path.Substring(dotLocation + 1);

            path = path.Substring(0, dotLocation);

            // Returns a clone, so callers can change parameter values and volume without touching
            // the stored event or each other.
            return GetGroup(path).GetEvent(name).Clone();
        }

        private Dictionary<String, SoundDef> registratedSoundDefs = new Dictionary<String, SoundDef>();
        
        /// <summary>
        /// Keyed by name; registering the same name twice throws from Dictionary.Add.
        /// </summary>
        internal void RegisterSoundDef(SoundDef soundDef)
        {
            registratedSoundDefs.Add(soundDef.name, soundDef);
        }

        internal SoundDef GetRegistratedSoundDef(String name)
        {
            return registratedSoundDefs[name];
        }

        internal override Node<EventProject>.ReadElementBody xmlElementParser
        {
            get
            {
                return (reader, project) =>
                {

                    // Replaces the project that was passed in, which Load supplies as null, so
                    // every nested ReadElement below receives this project.
                    project = this; 
                    
                    switch (reader.Name)
                    {
                        case "name":
                            name = ExtractXMLStringContent(reader);
                            break;
                        case "eventgroup":
                            var evtGroup = ReadElement<EventGroup>(reader, project);
                            eventgroups.Add(evtGroup.name, evtGroup);
                            break;
                        case "sounddeffolder":
                            var folder = ReadElement<SoundDefFolder>(reader, project);
                            soundDefFolders.Add(folder.name, folder);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                };
            }
        }
    };
}
