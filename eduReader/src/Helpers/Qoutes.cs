/*
 * Returns a randomly chosen education quotation from a fixed in-memory list. Each call picks on
 * its own, so the same quotation can come back twice in a row, and a failure during the pick comes
 * back as null rather than as an exception.
 */
using eduReader.Models;
using System;
using System.Collections.Generic;

namespace eduReader.Helpers
{
    public static class Qoutes
    {
        /// <summary>
        /// Built once when the class is first used and shared by every call; it holds 17 entries,
        /// each pairing the quote text with its author.
        /// </summary>
        static List<QouteObject> QouteList = new List<QouteObject>{
                new QouteObject() { Qoute = "Education is the most powerful weapon which you can use to change the world.", Person = "Nelson Mandela"},
                new QouteObject() { Qoute = "Education is not preparation for life; education is life itself.", Person = "John Dewey"},
                new QouteObject() { Qoute = "The only person who is educated is the one who has learned how to learn and change.", Person = "Carl Rogers"},
                new QouteObject() { Qoute = "The function of education is to teach one to think intensively and to think critically. Intelligence plus character - that is the goal of true education.", Person = "Martin Luther King, Jr."},
                new QouteObject() { Qoute = "Education is the key to unlock the golden door of freedom.", Person = "George Washington Carver"},
                new QouteObject() { Qoute = "It is the mark of an educated mind to be able to entertain a thought without accepting it.", Person = "Aristotle"},
                new QouteObject() { Qoute = "The whole purpose of education is to turn mirrors into windows.", Person = "Sydney J. Harris"},
                new QouteObject() { Qoute = "Education's purpose is to replace an empty mind with an open one.", Person = "Malcolm Forbes"},
                new QouteObject() { Qoute = "An investment in knowledge pays the best interest.", Person = "Benjamin Franklin"},
                new QouteObject() { Qoute = "Education is not the filling of a pail, but the lighting of a fire.", Person = "William Butler Yeats"},
                new QouteObject() { Qoute = "Education is the movement from darkness to light.", Person = "Allan Bloom"},
                new QouteObject() { Qoute = "Develop a passion for learning. If you do, you will never cease to grow.", Person = "Anthony J. D'Angelo"},
                new QouteObject() { Qoute = "Education is learning what you didn't even know you didn't know.", Person = "Daniel J. Boorstin"},
                new QouteObject() { Qoute = "The goal of education is the advancement of knowledge and the dissemination of truth.", Person = "John F. Kennedy"},
                new QouteObject() { Qoute = "The philosophy of the school room in one generation will be the philosophy of government in the next.", Person = "Abraham Lincoln"},
                new QouteObject() { Qoute = "The great aim of education is not knowledge but action.", Person = "Herbert Spencer"},
                new QouteObject() { Qoute = "He that loves reading has everything within his reach.", Person = "William Godwin"},
                };
        
        public static QouteObject GetQoute()
        {
            try
            {
                // Next(Count) gives a value from 0 to Count - 1, so with 17 entries the index is 0
                // to 16 and always in range; a new Random is created on every call.
                var Index = new Random().Next(QouteList.Count);

                return QouteList[Index];
            }
            catch (Exception)
            {
                // Reached if indexing fails, for example when the list is empty, since Next(0)
                // returns 0 and index 0 then throws; callers must handle a null result.
                return null;
            }
        }
    }
}
