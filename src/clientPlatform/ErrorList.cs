using System;

namespace clientPlatform {
//Clase para localizar los errores 
  public class ErrorList {
    
    public Error[] lista;

    public   ErrorList() {
      lista = new Error[]{};
    }

    /// <summary>
    /// Appends error when valor is null, empty or only whitespace. Each append copies the array,
    /// so adding n errors costs O(n²) overall.
    /// </summary>
    public   void rejectIfEmpty(String valor, Error error) {
      if (valor == null || valor.Trim().Length == 0) {
        Error[] aux = new Error[lista.Length + 1];
        for (int i = 0; i < lista.Length; i++) {
          aux[i] = lista[i];
        }
        aux[aux.Length - 1] = error;
        lista = aux;
      }
    }
    public   void rejectIfNotEmail(String valor, Error error) {
      // A very loose check: any non-blank text containing both "@" and "." passes, in any order.
      // "a.b@" is accepted, for example.
      if (valor == null || valor.Trim().Length == 0 || !valor.Contains("@") || !valor.Contains(".")) {
        Error[] aux = new Error[lista.Length + 1];
        for (int i = 0; i < lista.Length; i++) {
          aux[i] = lista[i];
        }
        aux[aux.Length - 1] = error;
        lista = aux;
      }
    }

    /// <summary>
    /// Always appends, duplicates included. Any SDKResponse built earlier keeps the old array and
    /// will not see this error.
    /// </summary>
    public   void addError(Error error) {
      
      Error[] aux = new Error[lista.Length + 1];
      for (int i = 0; i < lista.Length; i++) {
        aux[i] = lista[i];
      }
      aux[aux.Length - 1] = error;
      lista = aux;

    }

    public int Length(){

    	return this.lista.Length;
    }
  }
}
