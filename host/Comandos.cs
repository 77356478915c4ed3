/*
 * Turns each text command line into an action on the scene that Escena builds. Ejecutar splits the
 * line and dispatches on its first word. Resolver walks a dotted path through components by
 * reflection, and Invocar calls public methods with arguments that Convertir parses as JSON. Any
 * exception is caught and printed as an "error:" line, and EngineLoop.RunUntilIdle is then called.
 * After that, everything printed into Escena.Lineas is drained and written out, so each call
 * returns only the lines produced since the previous call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// Lee una orden por línea y hace lo que haría el cajero o el motor: abrir/cerrar una pantalla, escribir en un
/// campo, elegir una opción, pulsar un botón (método público), llamar a ApiController y ver textos, filas o datos.
/// </summary>
public class Comandos
{
    /// <summary>
    /// IgnoreCase lets command paths match field and property names in any case. NonPublic lets
    /// commands reach private serialized fields.
    /// </summary>
    const BindingFlags Miembros = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase;
    readonly Escena escena;
    readonly TextWriter salida;

    public Comandos(Escena escena, TextWriter salida)
    {
        this.escena = escena;
        this.salida = salida;
    }

    /// <summary>Ejecuta una orden, corre frames hasta que no quede pedido en curso y devuelve las líneas impresas.</summary>
    public List<string> Ejecutar(string linea)
    {
        linea = linea.Trim();
        if (linea != "" && !linea.StartsWith("#"))
        {
            // The split keeps at most three parts: the command, the path and the untouched
            // remainder. So "escribir Pago.monto 12 500" gives resto "12 500". RemoveEmptyEntries
            // makes repeated spaces between the first two words harmless.
            var partes = linea.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string orden = partes[0].ToLowerInvariant(), ruta = partes.Length > 1 ? partes[1] : "", resto = partes.Length > 2 ? partes[2] : "";
            try
            {
                switch (orden)
                {
                    case "abrir": Pantalla(ruta).gameObject.SetActive(true); break;
                    case "cerrar": Pantalla(ruta).gameObject.SetActive(false); break;
                    case "escribir": Escribir(ruta, resto); break;
                    // A non-integer remainder throws FormatException, and a path that is not a
                    // DropdownControllerWithSearch throws InvalidCastException. Both are reported
                    // by the catch below as an error line.
                    case "elegir": ((DropdownControllerWithSearch)Resolver(ruta)).Seleccionar(int.Parse(resto)); break;
                    // The path is cut at its last dot. For example, "Pago.boton.Confirmar"
                    // resolves "Pago.boton" and calls its method "Confirmar". A path with no dot
                    // makes LastIndexOf return -1, and Substring then throws, which is reported as
                    // an error.
                    case "clic": Invocar(Resolver(ruta.Substring(0, ruta.LastIndexOf('.'))), ruta.Substring(ruta.LastIndexOf('.') + 1), resto); break;
                    case "api": Invocar(ApiController.Instance, ruta, resto); break;
                    // "fila Lista.items 2" resolves child 2 of that list Transform and presses it.
                    // Row 0 is the header that Escena adds.
                    case "fila": Invocar(Resolver(ruta + "." + resto.Trim()), "OnButtonPressed", ""); break;
                    case "ver": Ver(Resolver(ruta)); break;
                    default: escena.Imprimir("error: orden desconocida " + orden); break;
                }
            }
            catch (Exception e)
            {
                // Reflection wraps exceptions thrown inside an invoked method in
                // TargetInvocationException; unwrapping prints the real message instead of the
                // wrapper's.
                escena.Imprimir("error: " + ((e as TargetInvocationException)?.InnerException ?? e).Message);
            }
            // This runs after a failed command too, so work started before the exception still
            // advances.
            EngineLoop.RunUntilIdle();
        }
        // The lines are copied before the shared list is cleared. Blank and "#" comment lines skip
        // execution but still drain any pending output.
        var lineas = escena.Lineas.ToList();
        escena.Lineas.Clear();
        foreach (var l in lineas) salida.WriteLine(l);
        return lineas;
    }

    /// <summary>
    /// The lookup is case-insensitive because of the Componentes comparer; an unknown screen name
    /// becomes an ArgumentException.
    /// </summary>
    MonoBehaviour Pantalla(string nombre) =>
        escena.Componentes.TryGetValue(nombre, out var c) ? c : throw new ArgumentException("no hay " + nombre);

    // Pantalla.campo[.campo...]; un número toma la fila n (la 0 es el encabezado) de una lista.
    object Resolver(string ruta)
    {
        // A numeric segment needs the current value to be a Transform. It takes the first
        // MonoBehaviour on that child, which is null if the child has none. Any other segment is a
        // field or property of the current object.
        var partes = ruta.Split('.');
        object actual = Pantalla(partes[0]);
        foreach (var p in partes.Skip(1))
        {
            if (int.TryParse(p, out int n))
                actual = ((Transform)actual).GetChild(n).GetComponent<MonoBehaviour>();
            else
            {
                var tipo = actual.GetType();
                var f = tipo.GetField(p, Miembros);
                // GetField on a derived type does not return private fields declared in its base
                // classes, so each base type is searched in turn.
                for (var b = tipo.BaseType; f == null && b != null; b = b.BaseType) f = b.GetField(p, Miembros);
                var pr = f == null ? tipo.GetProperty(p, Miembros) : null;
                if (f == null && pr == null) throw new ArgumentException($"{tipo.Name} no tiene {p}");
                actual = f != null ? f.GetValue(actual) : pr.GetValue(actual);
            }
        }
        return actual;
    }

    // Un campo de texto recibe lo tecleado; cualquier otro campo, el valor (como lo fija la escena).
    void Escribir(string ruta, string texto)
    {
        var destino = Resolver(ruta);
        if (destino is Campo campo) campo.InputField.text = texto;
        else if (destino is TMP_InputField input) input.text = texto;
        else
        {
            // The fallback sets the field on the parent object through Convertir. Only a field is
            // looked up, with no walk up the base types, and a missing field makes f null, so
            // SetValue throws and an error line is printed.
            int punto = ruta.LastIndexOf('.');
            var padre = Resolver(ruta.Substring(0, punto));
            var f = padre.GetType().GetField(ruta.Substring(punto + 1), Miembros);
            f.SetValue(padre, Convertir(texto, f.FieldType));
        }
    }

    void Ver(object valor)
    {
        switch (valor)
        {
            case TMP_Text t: escena.Imprimir(t.text); break;
            case TMP_InputField i: escena.Imprimir(i.text); break;
            case Campo c: escena.Imprimir(c.InputField.text); break;
            case GameObject g: escena.Imprimir(g.activeSelf ? "activo" : "inactivo"); break;
            case DropdownControllerWithSearch d:
                foreach (var o in d.Options) escena.Imprimir($"{o.Id}\t{o.Text}");
                escena.Imprimir("elegido: " + d.SelectedId);
                break;
            case Transform lista:
                // n starts at 1 to skip the header row. Each row prints the texts of its
                // serialized TMP_Text and TMP_InputField fields, joined by tabs.
                for (int n = 1; n < lista.childCount; n++)
                {
                    var fila = lista.GetChild(n).GetComponent<MonoBehaviour>();
                    var textos = Escena.Serializados(fila.GetType()).Select(f => f.GetValue(fila))
                        .Select(v => v is TMP_Text t ? t.text : v is TMP_InputField i ? i.text : null).Where(s => s != null);
                    escena.Imprimir(n + ": " + string.Join("\t", textos));
                }
                break;
            default:
                // ReferenceLoopHandling.Ignore keeps objects that reference themselves from
                // throwing during serialization.
                escena.Imprimir(JsonConvert.SerializeObject(valor, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
                break;
        }
    }

    // Los argumentos van separados por espacios; un objeto o lista va en JSON, un texto con espacios entre comillas.
    void Invocar(object destino, string nombre, string resto)
    {
        var args = Argumentos(resto);
        // The first public method with the same name whose parameter list accepts the argument
        // count wins. For example, M(int a, string b = "x") accepts 1 or 2 arguments, but not 0 or
        // 3.
        var metodo = destino.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase)
            .FirstOrDefault(m => m.Name.Equals(nombre, StringComparison.OrdinalIgnoreCase)
                && args.Count <= m.GetParameters().Length && args.Count >= m.GetParameters().Count(p => !p.IsOptional))
            ?? throw new ArgumentException($"{destino.GetType().Name} no tiene {nombre} con {args.Count} argumentos");
        // Parameters beyond the given arguments take their declared default value.
        var valores = metodo.GetParameters().Select((p, i) => i < args.Count ? Convertir(args[i], p.ParameterType) : p.DefaultValue).ToArray();
        var r = metodo.Invoke(destino, valores);
        // A coroutine result is started on the target itself, so the target must be a
        // MonoBehaviour. Any other non-null result is printed as "= " followed by its JSON.
        if (r is IEnumerator rutina) ((MonoBehaviour)destino).StartCoroutine(rutina);
        else if (r != null) escena.Imprimir("= " + JsonConvert.SerializeObject(r));
    }

    /// <summary>
    /// The text is parsed as JSON first: "5" becomes a number, "\"a b\"" the string a b, and {...}
    /// an object. Text that is not valid JSON, such as hola, is kept as a plain string, and the
    /// token is then converted to the target type.
    /// </summary>
    static object Convertir(string texto, Type tipo)
    {
        JToken j;
        try { j = JToken.Parse(texto); }
        catch (JsonReaderException) { j = new JValue(texto); }
        return j.ToObject(tipo);
    }

    /// <summary>
    /// Splits on whitespace outside quotes and brackets. For example, 3 {"a": 1} "x y" gives three
    /// tokens: 3, {"a": 1} and "x y". Quotes stay in the token so Convertir reads it as a JSON
    /// string, a backslash inside quotes skips the next character, and brackets inside quotes are
    /// not counted.
    /// </summary>
    static List<string> Argumentos(string s)
    {
        var r = new List<string>();
        for (int i = 0; i < s.Length;)
        {
            if (char.IsWhiteSpace(s[i])) { i++; continue; }
            int inicio = i, nivel = 0;
            bool comillas = false;
            for (; i < s.Length && (comillas || nivel > 0 || !char.IsWhiteSpace(s[i])); i++)
            {
                char c = s[i];
                if (comillas) { if (c == '\\') i++; else if (c == '"') comillas = false; }
                else if (c == '"') comillas = true;
                else if (c == '{' || c == '[') nivel++;
                else if (c == '}' || c == ']') nivel--;
            }
            r.Add(s.Substring(inicio, i - inicio));
        }
        return r;
    }
}
