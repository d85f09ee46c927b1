/*
 * Holds one job note with its author's short and full names, its entry time and whether it was
 * entered on another job. NotesObjectList is a plain list of these that can be seeded from any
 * sequence.
 */
using System;
using System.Collections.Generic;
using JobSheetBuilder.TemplateWrapper;

namespace JobSheetBuilder
{
    public class NotesObject
    {
        public NotesObject() { }
        public string Note { get; set; }
        public string EnteredBy { get; set; }
        public string EnteredByFullName { get; set; }
        public DateTime EnteredDT { get; set; }
        public bool EnteredOnOtherJob { get; set; }
    }

    public class NotesObjectList : List<NotesObject> 
    {
        public NotesObjectList()
        {

        }

        public NotesObjectList(IEnumerable<NotesObject> seed) 
            : base (seed)
        {

        }
    }
}
