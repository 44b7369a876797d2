/*
 * Reads a comma-separated file line by line and splits each line into a string array supplied by
 * the caller; quoted fields may contain commas. The reader opened in the constructor stays open
 * until Close or Dispose is called.
 */
using System;
using System.IO;

public class CSVReader : IDisposable
{
	StreamReader reader;
	bool disposed = false;
	
	public CSVReader (string path)
	{
		// Opens the file read-only; File.Open throws if the path does not exist.
		System.IO.FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read);
		System.IO.BufferedStream bs = new System.IO.BufferedStream(fs);
		reader = new System.IO.StreamReader(bs);
	}
	
	
	/// <summary>
	/// Reads the next line and splits its columns into posts.
	/// Returns false if there is no next line.
	/// </summary>
	public bool ReadNextLine (string[] posts)
	{
		string line = reader.ReadLine();
		if (line == null)
		{
			return false;
		}

		SplitPosts(line, posts);
		
		return true;

	}
	
	static void SplitPosts (string text, string[] posts)
	{
		bool inQuote = false;
		int post = 0;
		int start = 0;
		int count = 0;
		// Clearing first leaves null in every slot the line has no column for, and columns beyond
		// the array's length are dropped.
		Array.Clear(posts, 0, posts.Length);
		for (int i = 0; i < text.Length; i++)
		{
			if (text[i] == ',' && !inQuote)
			{
				if (post < posts.Length) posts[post] = text.Substring(start, count);
				post ++;
				start = i + 1;
				count = 0;
			}
			else if (text[i] == '"')
			{
				// An opening quote restarts the field just after it, so the quote is not part of
				// the value: for "a,b",c the first post is a,b.
				if (!inQuote)
				{
					start = i + 1;
					count = 0;
				}
				
				inQuote = !inQuote;
			}
			else
			{
				count ++;
			}
		}
		
		// The text after the last unquoted comma becomes the final post. For x,,y the posts are x,
		// an empty string and y; an empty line gives one empty post.
		if (post < posts.Length) posts[post] = text.Substring(start, count);
		post ++;
	}
	
	/// <summary>
	/// Close the file.
	/// </summary>
	public void Close ()
	{
		reader.Close();
	}
	
	protected virtual void Dispose (bool disposing)
	{
		if (!disposed)
		{
			if (disposing)
			{
				if (reader != null)
				{
					reader.Dispose();
				}
			}
			// The flag makes repeated Dispose calls do nothing.
			disposed = true;
		}
	}
	
	public void Dispose ()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
