// Stand-in for the VAkos Xmlconfig library (a third-party XML settings store that no package
// registry serves). Only the members mCamView calls; settings are real XML on disk.
using System.Xml;

namespace VAkos
{
	/// <summary>
	/// An XML settings file. Settings is its root element.
	/// </summary>
	public class Xmlconfig
	{
		private readonly XmlDocument document = new XmlDocument();

		/// <summary>
		/// create true starts an empty document; false loads the file at path.
		/// </summary>
		public Xmlconfig(string path, bool create)
		{
			if (create)
			{
				document.AppendChild(document.CreateElement("settings"));
			}
			else
			{
				document.Load(path);
			}
			Settings = new ConfigSetting(document.DocumentElement);
		}

		public ConfigSetting Settings { get; private set; }

		public void Save(string path)
		{
			document.Save(path);
		}
	}

	/// <summary>
	/// One element of the settings tree.
	/// </summary>
	public class ConfigSetting
	{
		private readonly XmlElement element;

		public ConfigSetting(XmlElement element)
		{
			this.element = element;
		}

		/// <summary>
		/// The first child of that name, created (with an empty value) when missing.
		/// </summary>
		public ConfigSetting this[string name]
		{
			get
			{
				XmlElement child = element[name];
				if (child == null)
				{
					return AddChild(name);
				}
				return new ConfigSetting(child);
			}
		}

		public string Name
		{
			get { return element.Name; }
		}

		public string Value
		{
			get { return element.InnerText; }
			set { element.InnerText = value; }
		}

		/// <summary>
		/// Appends a new child of that name, even when one already exists.
		/// </summary>
		public ConfigSetting AddChild(string name)
		{
			return new ConfigSetting((XmlElement)element.AppendChild(element.OwnerDocument.CreateElement(name)));
		}

		/// <summary>
		/// The number of child elements; with recursive, their descendants too.
		/// </summary>
		public int ChildCount(bool recursive)
		{
			int count = 0;
			foreach (ConfigSetting child in Children())
			{
				count += 1 + (recursive ? child.ChildCount(true) : 0);
			}
			return count;
		}

		public ConfigSetting[] Children()
		{
			XmlNodeList nodes = element.SelectNodes("*");
			ConfigSetting[] children = new ConfigSetting[nodes.Count];
			for (int i = 0; i < nodes.Count; i++)
			{
				children[i] = new ConfigSetting((XmlElement)nodes[i]);
			}
			return children;
		}

		public void Remove()
		{
			if (element.ParentNode != null)
			{
				element.ParentNode.RemoveChild(element);
			}
		}

		public void RemoveChildren()
		{
			element.RemoveAll();
		}
	}
}
