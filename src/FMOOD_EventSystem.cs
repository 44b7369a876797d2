/*
 * Scene-wide singleton that owns one FMOOD.EventSystem and hands out loaded projects, caching them
 * by full path.
 */
using UnityEngine;
using FMOOD;
using FMOOD.Internal;
using System;
using System.Collections.Generic;
using System.IO;

public class FMOOD_EventSystem : MonoSingleton<FMOOD_EventSystem> {
	[NonSerialized]
	private Dictionary<string, EventProject> loadedProjects = new Dictionary<string, EventProject>();
	FMOOD.EventSystem m_eventSystem;

	protected override void Init()
	{
		if (m_eventSystem == null) FMOOD.EventSystem.Create(out m_eventSystem);
	}

	public EventProject LoadProject(string filename) {
		// Cache keys use the combined path, so repeated loads of one name return the same
		// EventProject instance.
		filename = System.IO.Path.Combine(Paths.AppContentDataPath, filename);
		
		FMOOD.Result result;
		EventProject project = null;
		if (loadedProjects.ContainsKey(filename)) {
			project = loadedProjects[filename];
		} else {
			result = this.m_eventSystem.Load(filename, out project);
			// A failed load is not cached and returns null, so a later call tries loading again.
			if (result == FMOOD.Result.OK) {
				loadedProjects[filename] = project;
			}
		}
		return project;
	}
}
