/*
 * Clears or reads XML data. WriteXml empties the root element of an XML file that already exists
 * under the application's data path, and ReadXMLAnimData turns an XML string into one string array
 * per animation entry.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

public class XMLdata
{
    public XMLdata()
    {
    }

    public void WriteXml( string name, string folder )
    {
        // The parts are joined with no separators, so folder must start and end with a slash for
        // the path to resolve.
        string path = UnityEngine.Application.dataPath + folder + name + ".xml";
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;

        // Only an existing file is touched: RemoveAll drops the root's children and attributes,
        // keeps the empty root, and saves. A missing file is not created.
        if ( File.Exists( path ) )
        {
            doc.Load( path );

            XmlElement root = doc.DocumentElement;
            root.RemoveAll();

            doc.Save( path );
        }
    }

    public List<string[]> ReadXMLAnimData( string data )
    {
        XmlDocument xmlDoc = new XmlDocument();

        List<string[]> AnimList = new List<string[]>();

        using ( XmlReader reader = XmlReader.Create( new StringReader(data) ) )
        {
            xmlDoc.Load( reader );
            // The string needs at least one Animations element. Only the first is used, and every
            // Animation element beneath it at any depth is read.
            XmlNodeList nodes = xmlDoc.GetElementsByTagName( "Animations" );
            XmlNodeList AnimationNodes = ( (XmlElement)nodes[0] ).GetElementsByTagName( "Animation" );

            foreach ( XmlElement animationtElement in AnimationNodes )
            {
                // Each array holds seven attribute values in fixed order: Name, TextureID,
                // StartFrame, EndFrame, Rows, Columns, NumLoops. All values stay strings, and an
                // absent attribute gives an empty entry.
                string[] anim = {   
                                animationtElement.GetAttribute( "Name" ),

                                animationtElement.GetAttribute( "TextureID" ),
                                animationtElement.GetAttribute( "StartFrame" ), 
                                animationtElement.GetAttribute( "EndFrame" ),

                                animationtElement.GetAttribute( "Rows" ),
                                animationtElement.GetAttribute( "Columns" ),

                                animationtElement.GetAttribute( "NumLoops" )
                };

                AnimList.Add( anim );
            }
        }

        return AnimList;
    }
}
