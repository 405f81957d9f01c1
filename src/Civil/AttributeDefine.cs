/*
 * Defines two custom attributes, DescPopupAttribute and GameObjRefAttribute, each holding one
 * description string that is set by the constructor and exposed only through a getter.
 */
using System;
using UnityEngine;

namespace Civil
{
	public class DescPopupAttribute : System.Attribute
	{
	    private string description;

	    public string Description
	    {
	        get { return description; }
	    }

		public DescPopupAttribute(string description)
		{
			this.description = description;	
		}
	}

	public class GameObjRefAttribute : System.Attribute
	{
	    private string description;

	    public string Description
	    {
	        get { return description; }
	    }

		public GameObjRefAttribute(string description)
		{
			this.description = description;
		}
	}
}
