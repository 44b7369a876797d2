using UnityEngine;

/// <summary>
/// Inherit from this base class to create a singleton.
/// e.g. public class MyClassName : MonoSingleton<MyClassName> {}
/// 
/// The instance is looked up in the scene on first access; if none exists,
/// a temporary one is created.
/// </summary>
/// <typeparam name="T"></typeparam>
	public abstract class MonoSingleton<T> : MonoBehaviour 
		where T : MonoSingleton<T>
	{
	  private static T m_instance;
	 
	  public static T instance
	  {
		get
		{
		  if (m_instance == null)
		  {
			  // Finds an existing scene instance before creating one; Init runs once on whichever
			  // instance is adopted.
			  m_instance = FindObjectOfType(typeof(T)) as T;
			  
			  if( m_instance == null ) {              
			  	Debug.Log("No instance of " + typeof(T).ToString() + ", a temporary one is created.");  
				m_instance = new GameObject("Temp Instance of " + typeof(T).ToString(), typeof(T) ).GetComponent<T>();
				 
				if (m_instance == null)
				{
				Debug.LogError("Problem during the creation of " + typeof(T).ToString());
				}
			  }
			  else
			  {
			    // A new instance has already run Init from its Awake.
			    m_instance.Init();
			  }
		  }
		  return m_instance;
		}
	  }
	  
	  public static bool hasInstance 
	  {
		  get { return m_instance != null; }
	  }

	  /// <summary>
	  /// The instance if one exists; never creates one.
	  /// </summary>
	  public static T weakInstance
	  {
		  get { return m_instance; }
	  }

	  public static void EnsureExistance()
	  {
		  T existing = instance;
	  }
	  
	  private void Awake()
	  {
	    // Only the first instance to wake becomes the singleton; later ones are left as they are.
	    if (m_instance == null)
	    {
	      m_instance = this as T;
	      m_instance.Init();
	    }
	  }

	  protected virtual void Init() 
	  { }

	  protected virtual void OnDestroy()
	  {
		if (ReferenceEquals(m_instance, this))
		{
			m_instance = null;
		}
	  }
	  
	  /// <summary>
	  /// Clearing on quit prevents a stale destroyed instance being returned afterwards.
	  /// </summary>
	  private void OnApplicationQuit() {
		// release reference on exit
		m_instance = null;
	  }
	}
