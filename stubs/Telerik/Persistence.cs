// Plain stand-in for Telerik UI for WPF (commercial, not served by any registry): only the members QualeBex calls; it does not behave like the real controls.
// Persistence: a registry of custom property providers and a manager that stores what the provider registered
// for an object's type provides, as a small XML document (XmlSerializer per property).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Telerik.Windows.Persistence.Services;

namespace Telerik.Windows.Persistence
{
    public class PersistenceManager
    {
        /// <summary>Empty stream when no provider is registered for the object's type.</summary>
        public Stream Save(object obj)
        {
            MemoryStream stream = new MemoryStream();
            ICustomPropertyProvider provider = ServiceProvider.Find(obj.GetType());
            if (provider != null)
            {
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { CloseOutput = false }))
                {
                    writer.WriteStartElement("Properties");
                    foreach (CustomPropertyInfo info in provider.GetCustomProperties())
                    {
                        object value = provider.ProvideValue(info, obj);
                        writer.WriteStartElement("Property");
                        writer.WriteAttributeString("Name", info.Name);
                        if (value != null)
                        {
                            new XmlSerializer(info.PropertyType).Serialize(writer, value);
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }
            stream.Position = 0;
            return stream;
        }

        /// <summary>Does nothing for an empty stream or an unregistered type.</summary>
        public void Load(object obj, Stream stream)
        {
            ICustomPropertyProvider provider = ServiceProvider.Find(obj.GetType());
            if (provider == null || stream.Length == 0)
            {
                return;
            }
            XDocument document = XDocument.Load(stream);
            CustomPropertyInfo[] infos = provider.GetCustomProperties();
            provider.InitializeObject(obj);
            foreach (XElement element in document.Root.Elements("Property"))
            {
                CustomPropertyInfo info = infos.FirstOrDefault(i => i.Name == (string)element.Attribute("Name"));
                XElement content = element.Elements().FirstOrDefault();
                if (info != null && content != null)
                {
                    provider.RestoreValue(info, obj, new XmlSerializer(info.PropertyType).Deserialize(content.CreateReader()));
                }
            }
        }
    }
}

namespace Telerik.Windows.Persistence.Services
{
    public interface IPersistenceProvider
    {
    }

    public interface ICustomPropertyProvider : IPersistenceProvider
    {
        CustomPropertyInfo[] GetCustomProperties();

        void InitializeObject(object context);

        object InitializeValue(CustomPropertyInfo customPropertyInfo, object context);

        object ProvideValue(CustomPropertyInfo customPropertyInfo, object context);

        void RestoreValue(CustomPropertyInfo customPropertyInfo, object context, object value);
    }

    public class CustomPropertyInfo
    {
        public CustomPropertyInfo(string name, Type propertyType)
        {
            Name = name;
            PropertyType = propertyType;
        }

        public string Name { get; }

        public Type PropertyType { get; }
    }

    public static class ServiceProvider
    {
        private static readonly Dictionary<Type, IPersistenceProvider> Providers = new Dictionary<Type, IPersistenceProvider>();

        public static void RegisterPersistenceProvider<T>(Type type, T provider) where T : IPersistenceProvider
        {
            lock (Providers)
            {
                Providers[type] = provider;
            }
        }

        /// <summary>The custom property provider registered for the type or its nearest base type.</summary>
        internal static ICustomPropertyProvider Find(Type type)
        {
            lock (Providers)
            {
                for (Type t = type; t != null; t = t.BaseType)
                {
                    if (Providers.TryGetValue(t, out IPersistenceProvider provider) && provider is ICustomPropertyProvider custom)
                    {
                        return custom;
                    }
                }
            }
            return null;
        }
    }
}
