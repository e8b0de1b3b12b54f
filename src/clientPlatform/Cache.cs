using System;
using System.Collections;

/* *
 * Cache simple, no recoge basura, los datos se borran de la cache siempre que alguno de los dos criterios 
 * siguientes se cumpla:
 * 		1) Ha superado el tiempo de vida.
 * 		2) Alcanzado el tamaño máximo de la cache, se borraría el objeto usado que más tiempo hace que no se usa.
 */
namespace clientPlatform
{
	
	/// <summary>
	/// Three collections must stay in step. valueTable maps key to item, ttlTable maps expiry time
	/// to key, and usedTable maps last-use time to item. Every removal touches all three.
	/// </summary>
	public static class Cache
	{
		
		//Minutos de TTL
		public static double MinutesLive = 0.1;
		
		//Los dos comparadores
		static TtlComparer ttlComp= new TtlComparer ();
		/// <summary>
		/// Both sorted tables use DateTime keys, and SortedList rejects duplicate keys, so a
		/// stamp already present is moved forward by one tick before it is added.
		/// </summary>
		static UsedComparer usedComp= new UsedComparer ();
		
		//Tabla Hash para búsquedas eficientes
		private static Hashtable valueTable= new Hashtable ();
		
		//Orden por TTL para borrado eficiente
		private static SortedList ttlTable= new SortedList (ttlComp);
		
		//Orden por usedT para borrado eficiente
		private static SortedList usedTable= new SortedList (usedComp);
		
		//Tamaño límite cache
		public static int size= 100;
		
		private class item{
			
			public string key;
			public string value;
			public DateTime ttl;
			public DateTime usedT;
			
			public item (string key,string value){
				this.key=key;
				this.value=value;
				// The expiry is fixed when the item is put; get does not extend it. With
				// MinutesLive = 0.1, an entry lives 6 seconds.
				this.ttl= DateTime.Now.AddMinutes (MinutesLive);
				this.usedT=DateTime.Now;
			}
		}
		
		
		
		private class TtlComparer:IComparer{
			
			public TtlComparer ()
			{
			}
			
			public int Compare (object in1, object in2){
				DateTime i1= (DateTime)in1;
				DateTime i2=(DateTime)in2;
				return i1.CompareTo (i2);
			}
		}
		
		//Comparador por uso
		private class UsedComparer:IComparer{
			
			public UsedComparer ()
			{
			}
			
			public int Compare (object in1, object in2){
				DateTime i1= (DateTime)in1;
				DateTime i2=(DateTime)in2;
				return i1.CompareTo (i2);
			}
		}
		
		//Borra según el indice en ttlTabla
		private static void deleteByTTLindex (int indexTtl){
			//Obtenemos la key y el item
			string key= (string)ttlTable.GetByIndex (indexTtl);
			// IndexOfValue on usedTable matches the same item object by reference.
			item value=(item) valueTable[key];
			int indexUsed= usedTable.IndexOfValue (value);
			valueTable.Remove (key);
			ttlTable.RemoveAt (indexTtl);
			usedTable.RemoveAt (indexUsed);
		}
		
		//Borra según el indice en usedTable
		private static void deleteByUsedIndex (int indexUsed){
			//Tomamos el valor
			item value=(item)usedTable.GetByIndex (indexUsed);
			
			//Lo eliminamos de las colecciones en las que se encuentre
			valueTable.Remove (value.key);
			// ttlTable stores the key string as its value, so the entry is found by string
			// equality with a linear search.
			ttlTable.RemoveAt (ttlTable.IndexOfValue (value.key));
			usedTable.RemoveAt (indexUsed);
		}
		
		
		/// <summary>
		/// The key must not already be in the cache, because Hashtable.Add throws on a duplicate
		/// key.
		/// </summary>
		public static void put (string key,string value){
			
			//Si la entrada anterior ha caducado la borramos
			item old= (item)valueTable [key];
			if (old != null && old.ttl.CompareTo (DateTime.Now) < 0)
				deleteByUsedIndex (usedTable.IndexOfKey (old.usedT));
			
			//Si estamos en el máximo borramos un item
			if (valueTable.Count >= size) {
				int count= ttlTable.Count;
				int index=0;
				bool found = false;
				//Intentamos borrar por ttl
				while (index<count && !found) {
					
					// ttlTable is in ascending expiry order. The loop stops at the first past
					// entry, leaving index one past it, hence index-1 below.
					DateTime dt= (DateTime)ttlTable.GetKey (index);
					if (dt.CompareTo (DateTime.Now) < 0)  
						found = true;/// Esto es <, no >
					
					index++;
				}
				if (found) {
					deleteByTTLindex (index-1);
				} else {//Borramos por uso
					// With nothing expired, index 0 of usedTable is the least recently used entry.
					deleteByUsedIndex (0);
				}
				 
			}
			
			
			//Creamos la entrada en la cache
			item newValue= new item (key,value);
			while (ttlTable.ContainsKey (newValue.ttl))
				newValue.ttl= newValue.ttl.AddTicks (1);
			while (usedTable.ContainsKey (newValue.usedT))
				newValue.usedT= newValue.usedT.AddTicks (1);
			
			//La añadimos a esta tabla, indexada por key
			valueTable.Add (key,newValue);
			
			//A la tabla ordenada por ttl
			ttlTable.Add (newValue.ttl,newValue.key);
			
			//A la tabla ordenada por uso
			usedTable.Add (newValue.usedT,newValue);
			
			
			
			
			
				
		}
		
		public static string get (string key,string valueForNot){
			//Obtenemos la key indexando por key
			item value=(item)valueTable [key];
			//Si no está la devolvemos
			if (value == null) {
				return valueForNot;
			}
			//Si ha caducado la borramos
			if (value.ttl.CompareTo (DateTime.Now) < 0) {//De igual manera esto es <
				// An expired entry is removed on read, so stale values are never returned.
				deleteByUsedIndex (usedTable.IndexOfKey (value.usedT));
				return valueForNot;
			}
			
			//De lo contrario la devolmeos y actualizamos el uso
			//Del Item que hay en la tabla
			
			//Su indice en la tabla ordenada
			int indexUsed= usedTable.IndexOfKey (value.usedT);
			
			//Actualizamos
			value.usedT= DateTime.Now;
			
			
			// A SortedList key cannot change in place. The entry is removed and re-added under the
			// new time, which moves it to the most-recent end.
			usedTable.RemoveAt (indexUsed);
			while (usedTable.ContainsKey (value.usedT))
				value.usedT= value.usedT.AddTicks (1);
			usedTable.Add (value.usedT,value);
			
			return value.value;
			
			
		}
		
		
	
	}
}
